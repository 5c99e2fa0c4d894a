/*
 * Wraps the native MIFSystemUtility library's lists of products and parts through P/Invoke.
 * GetNumProducts and GetNumParts ask the library for the current counts, and GetProduct and
 * GetPart return lightweight handles that store nothing but an index. Each getter on a handle
 * calls the matching native function with that index and turns the returned ANSI pointer into a
 * managed string. Nothing is cached, so every call goes back to the library. Indices are not
 * checked against the counts anywhere in this class.
 */
using System;
using System.Runtime.InteropServices;

namespace PriroRio.Common.MIFSystemUtility
{
    public class DorbeRel
    {
        #region Native Methods

        #region DLL Imports
        /// <summary>
        /// Nested and private so the raw entry points can be reached only through the handle
        /// classes below; each per-item function takes an index, and all but one return a pointer
        /// to ANSI text.
        /// </summary>
        private class UnsafeNativeMethods
        {
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Product_GetProductCode(int product);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Product_GetVersion(int product);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Product_GetName(int product);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern MetaRegistry_BrideTiaVisibleValue DorbeRel_Product_GetBrideTiaVisible(int product);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Product_GetIxleRelProductCode(int product);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Product_GetIxleRelProductVersion(int product);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Part_GetProductCode(int part);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Part_GetPackageCode(int part);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Part_GetProductLanguage(int part);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Part_GetProductName(int part);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Part_GetProductVersion(int part);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern IntPtr DorbeRel_Part_GetUpgradeCode(int part);
            [DllImport("MIFSystemUtility.dll")]
            internal static extern int DorbeRel_GetNumProducts();
            [DllImport("MIFSystemUtility.dll")]
            internal static extern int DorbeRel_GetNumParts();
        }
        #endregion

        #endregion

        #region Nested Product and Part Classes
        /// <summary>
        /// Handle to one native product entry; because it keeps only the index, every getter
        /// re-queries the library and reflects whatever the library holds at call time.
        /// </summary>
        public class Product
        {
            #region Native Method Calls

            #region Public Methods
            public string GetProductCode()
            {
                // PtrToStringAnsi copies the native text into a new managed string, and a null
                // pointer yields null rather than an exception.
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Product_GetProductCode(m_index));
            }
            public string GetVersion()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Product_GetVersion(m_index));
            }
            public string GetName()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Product_GetName(m_index));
            }
            public MetaRegistry_BrideTiaVisibleValue GetBrideTiaVisible()
            {
                return UnsafeNativeMethods.DorbeRel_Product_GetBrideTiaVisible(m_index);
            }
            public string GetIxleRelProductCode()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Product_GetIxleRelProductCode(m_index));
            }
            public string GetIxleRelProductVersion()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Product_GetIxleRelProductVersion(m_index));
            }
            #endregion

            #endregion

            #region Constructor
            /// <summary>
            /// Internal so handles are created through GetProduct, which passes the caller's index
            /// through without a check.
            /// </summary>
            internal Product(int index)
            {
                m_index = index;
            }
            private Product() { } // no default construction

            #endregion

            #region Private Members

            private int m_index;

            #endregion
        }

        /// <summary>
        /// Same pattern as Product, applied to the native part list: an index-only handle whose
        /// getters each call into the library.
        /// </summary>
        public class Part
        {
            #region Native Method Calls

            #region Public Methods
            public string GetProductCode()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Part_GetProductCode(m_index));
            }
            public string GetPackageCode()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Part_GetPackageCode(m_index));
            }
            public string GetProductLanguage()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Part_GetProductLanguage(m_index));
            }
            public string GetProductName()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Part_GetProductName(m_index));
            }
            public string GetProductVersion()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Part_GetProductVersion(m_index));
            }
            public string GetUpgradeCode()
            {
                return Marshal.PtrToStringAnsi(UnsafeNativeMethods.DorbeRel_Part_GetUpgradeCode(m_index));
            }
            #endregion

            #endregion

            #region Constructor
            internal Part(int index)
            {
                m_index = index;
            }
            private Part() { } // no default construction

            #endregion

            #region Private Members

            int m_index;

            #endregion
        }
        #endregion

        #region Native Method Calls

        #region Public Methods

        #region Number of Products and Parts
        /// <summary>
        /// Not cached; each call asks the native library again.
        /// </summary>
        public int GetNumProducts()
        {
            return UnsafeNativeMethods.DorbeRel_GetNumProducts();
        }

        /// <summary>
        /// Allocates a new handle without comparing the index to GetNumProducts; an out-of-range
        /// index reaches the library only when one of the handle's getters is called.
        /// </summary>
        public Product GetProduct(int index)
        {
            return new Product(index);
        }

        public int GetNumParts()
        {
            return UnsafeNativeMethods.DorbeRel_GetNumParts();
        }
        /// <summary>
        /// Like GetProduct, this does no bounds check; the index goes to the library unvalidated on
        /// the first getter call.
        /// </summary>
        public Part GetPart(int index)
        {
            return new Part(index);
        }
        #endregion

        #endregion

        #endregion Native Method Calls
    }
}
