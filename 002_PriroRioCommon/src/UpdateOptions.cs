/*
 * Stores the client's update-check preferences in the UpdateOptionsSection of an IUpdateConfig:
 * whether scheduled checking is on, its day and hour, which update selection to check, and whether
 * popup warnings are shown. The constructor validates the stored options version before any
 * property can be used, so a section written with a version above 1 makes construction throw.
 * Every property reads or writes the config on each access, and nothing is cached here.
 */
using System;
using StructureMap;

namespace PriroRio.Common {
    [Pluggable("Default")]
    public class UpdateOptions : IUpdateOptions {
        private IUpdateConfig _config;

        public UpdateOptions( IUpdateConfig config ) {
            _config = config;
            CheckSettings();
        }

        /// <summary>
        /// If the stored version cannot be read, it is rewritten as 1 and the local value stays 0,
        /// which passes the check below; a stored 2 throws.
        /// </summary>
        private void CheckSettings() {
            int version = 0;
            try {
                version = _config.GetInt( UpdateConfig.UpdateOptionsSection, "Version", 1, true );
            } catch {
                _config.SetObject( UpdateConfig.UpdateOptionsSection, "Version", 1 );
            }
            // check to see if the version of the options is outside of the range of this library
            if( version > 1 )
                throw new Exception( "Options Version incorrect" );
        }

        public bool ScheduledChecking {
            get { return _config.GetBool( UpdateConfig.UpdateOptionsSection, "Scheduled", false, false ); }
            set { _config.SetObject( UpdateConfig.UpdateOptionsSection, "Scheduled", value ); }
        }

        public OptionsScheduleDays ScheduleDay {
            get {
                // When nothing is stored, the default is today's day of week cast to the enum, so
                // an unsaved value follows the current date instead of staying fixed.
                return (OptionsScheduleDays)_config.GetInt( UpdateConfig.UpdateOptionsSection, "ScheduleDay", (int)DateTime.Now.DayOfWeek, false ); 
            }
            set { _config.SetObject( UpdateConfig.UpdateOptionsSection, "ScheduleDay", (int)value ); }
        }

        /// <summary>
        /// Gets and sets hour of day at which scheduled checking should occur. Valid range is 0-23.
        /// </summary>
        public int ScheduleHour {
            // As with ScheduleDay, an unset hour defaults to the current hour, for example 14 when
            // read at 2:30 PM.
            get { return _config.GetInt( UpdateConfig.UpdateOptionsSection, "ScheduleHour", DateTime.Now.Hour, false ); }
            set { 
                // Both 24 and -1 throw, while 0 and 23 are stored.
                if( value >= 24 || value < 0 )
                    throw new Exception();
                _config.SetObject( UpdateConfig.UpdateOptionsSection, "ScheduleHour", value ); 
            }
        }

        /// <summary>
        /// Gets/Sets which update selection should be checked for updates. Updates set to be deselected by default cannot be suppressed.
        /// </summary>
        public OptionsUpdateSelection UpdateSelection {
            get { return (OptionsUpdateSelection)_config.GetInt( UpdateConfig.UpdateOptionsSection, "UpdateSelection", 1, false ); }
            set { _config.SetObject( UpdateConfig.UpdateOptionsSection, "UpdateSelection", (int)value ); }
        }

        public bool ToastWarningUpdates {
            get { return _config.GetBool( UpdateConfig.UpdateOptionsSection, "ToastWarnings", true, false ); }
            set { _config.SetObject( UpdateConfig.UpdateOptionsSection, "ToastWarnings", value ); }
        }

    }
}
