/*
 * Decides whether the calling process is the first to claim a named global mutex, whose name can
 * be narrowed by login session, by user account or both. Construct with a name, then call
 * IsPrimaryInstance. Each mutex object is kept in a static list, so it stays referenced after the
 * call returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

// call SingleInstance.IsPrimaryInstance

namespace PriroRio.Common {
    public class SingleInstance {
        public enum Uniqueness {
            BySystem = 0,
            ByLoginSession = 1,
            ByDesktop = 2,
            ByUserAccount = 4
        }

        private static List<Mutex> _primaryMutexes = new List<Mutex>();
        private string _primaryInstanceMutexName;

        public SingleInstance( string name, Uniqueness howUnique ) {
            _primaryInstanceMutexName = CreateMutexName( name, howUnique );
        }

        public SingleInstance( string name ):this( name, Uniqueness.BySystem ) {
        }

        public bool IsPrimaryInstance() {
            bool isPrimary;
            Mutex primaryMutex;
            try {
                // Creating a mutex whose name already exists sets isPrimary to false; being denied
                // access to an existing one also counts as not primary.
                primaryMutex = new Mutex( true, _primaryInstanceMutexName, out isPrimary );
                _primaryMutexes.Add( primaryMutex );

            } catch( UnauthorizedAccessException ) {

                return false;
            }
            if( isPrimary ) {
                primaryMutex.ReleaseMutex();
            }

            return isPrimary;
        }


        /// <summary>
        /// Flags are tested bit by bit. ByLoginSession | ByUserAccount puts the session ID first,
        /// then the domain and user name, then the caller's name, while BySystem gives "Global\"
        /// followed by the name alone.
        /// </summary>
        private static string CreateMutexName( string instanceName, Uniqueness howUnique ) {

            string name = string.Empty;

            if( ( howUnique & Uniqueness.ByLoginSession ) == Uniqueness.ByLoginSession ) {
                name += Process.GetCurrentProcess().SessionId.ToString();
            }

            if( ( howUnique & Uniqueness.ByUserAccount ) == Uniqueness.ByUserAccount ) {
                name += System.Environment.UserDomainName + System.Environment.UserName;
            }

            return "Global\\" + name + instanceName;
        }

    }
}
