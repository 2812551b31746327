/*
 * Holds per-user preferences (five on/off flags and two last-used strings) and tells data-bound
 * listeners when one changes, through INotifyPropertyChanged. Each setter compares the new value
 * with its backing field, stores it only when it differs, then calls RaisePropertyChanged with the
 * property's own name. So the event fires once per real change and not on reassignment of the same
 * value. A new instance starts with every flag false and both strings empty.
 */
using System.ComponentModel;

namespace Talvevan.EZZone.UI.Infrastructure.Services
{
	public class UserSettings : INotifyPropertyChanged
	{
		#region Private Variables

        private bool hideChangingPartNumberPopup;
        private bool hideDetectModulesPopup;
        private bool hideVideoHelpToolWindow;
        private bool saveXMLFormat;
        private bool writeImportReport;
        private string timeZoneLastUsed;
        private string cultureLastUsed;

        #endregion 

        #region Constructor
        public UserSettings()
        {
            hideChangingPartNumberPopup = false;
            hideDetectModulesPopup = false;
            hideVideoHelpToolWindow = false;
            saveXMLFormat = false;
            writeImportReport = false;
            // The strings go through their setters, and empty differs from the field's initial
            // null, so a change is raised. No handler can be attached yet inside the constructor,
            // so no event reaches anyone.
            TimeZoneLastUsed = string.Empty;
            CultureLastUsed = string.Empty;
        }
        #endregion Constructor

        #region Interface Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion 

        #region Public Properties

        public bool HideChangingPartNumberPopup
        {
            get { return hideChangingPartNumberPopup; }
            set
            {
                // Guards against redundant notifications: setting true twice in a row raises the
                // event only for the first assignment.
                if (value != hideChangingPartNumberPopup)
                {
                    hideChangingPartNumberPopup = value;
                    // The name passed must match the property name exactly, or bound views
                    // listening for it will not refresh.
                    RaisePropertyChanged("HideChangingPartNumberPopup");
                }
            }
        }

        public bool HideDetectModulesPopup
        {
            get { return hideDetectModulesPopup; }
            set
            {
                if (value != hideDetectModulesPopup)
                {
                    hideDetectModulesPopup = value;
                    RaisePropertyChanged("HideDetectModulesPopup");
                }
            }
        }

        public bool HideVideoHelpToolWindow
        {
            get { return hideVideoHelpToolWindow; }
            set
            {
                if (value != hideVideoHelpToolWindow)
                {
                    hideVideoHelpToolWindow = value;
                    RaisePropertyChanged("HideVideoHelpToolWindow");
                }
            }
        }

        public bool SaveXMLFormat
        {
            get { return saveXMLFormat; }
            set
            {
                if (value != saveXMLFormat)
                {
                    saveXMLFormat = value;
                    RaisePropertyChanged("SaveXMLFormat");
                }
            }
        }

        public bool WriteImportReport
        {
            get { return writeImportReport; }
            set
            {
                if (value != writeImportReport)
                {
                    writeImportReport = value;
                    RaisePropertyChanged("WriteImportReport");
                }
            }
        }
        public string TimeZoneLastUsed
        {
            get { return timeZoneLastUsed; }
            set
            {
                // String != compares text, not references, so reassigning equal text raises
                // nothing, while null versus empty counts as a change.
                if (timeZoneLastUsed != value)
                {
                    timeZoneLastUsed = value;
                    RaisePropertyChanged("TimeZoneLastUsed");
                }
            }
        }
        public string CultureLastUsed
        {
            get { return cultureLastUsed; }
            set
            {
                if (cultureLastUsed != value)
                {
                    cultureLastUsed = value;
                    RaisePropertyChanged("CultureLastUsed");
                }
            }
        }
        #endregion Public Properties

        #region Data Binding
        /// <summary>
        /// Public, so outside code can raise a notification for any name, including one with no
        /// matching property.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, so raising then would throw without
            // this check.
            if (null != PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Data Binding
    }
}
