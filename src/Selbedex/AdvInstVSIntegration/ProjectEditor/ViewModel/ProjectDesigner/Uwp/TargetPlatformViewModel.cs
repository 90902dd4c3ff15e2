/*
 * View model for one target platform row of a UWP package: it exposes the platform's name, enabled
 * state and version range, writing changes through to the platform COM object while it is held.
 * Name and enabled state are cached in fields on each read, so they keep their last values after
 * ReleaseData drops the COM object. Validation errors come from the IDataErrorInfo indexer, which
 * asks the owner's callback whether the enabled flag may be cleared.
 */
using Advinst.Interop;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Selbedex.AdvInstVSIntegration.Properties;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner.Uwp
{
    public class TargetPlatformViewModel : AdvinstDataViewModel, IDataErrorInfo
    {
        public delegate void CheckedChangedHandler(Object sender, bool aValue);
        /// <summary>
        /// Raised after every IsChecked assignment with the new value, even when the value did not
        /// change.
        /// </summary>
        public CheckedChangedHandler CheckedChanged;

        private string mMinVersion;
        private string mMaxVersion;
        private string mName;
        private bool mEnabled;
        private IUwpPlatform mPlatform;

        // function to allow only checking as last action
        private readonly Func<bool> mRevertUncheck;

        private void OnCheckedChanged(bool aValue)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, aValue);
        }

        public string PlatformName
        {
            get
            {
                if (mPlatform != null)
                    mName = mPlatform.Name;

                return mName;
            }
        }

        public bool IsChecked
        {
            get
            {
                if (mPlatform != null)
                    mEnabled = mPlatform.Enabled;

                return mEnabled;
            }
            set
            {
                mEnabled = value;

                if (mPlatform != null)
                    mPlatform.Enabled = value;

                this.NotifyPropertyChanged("IsChecked");
                OnCheckedChanged(value);
            }
        }

        public string MinVersion
        {
            get
            {
                return mMinVersion;
            }
            set
            {
                // The text is always kept so the indexer can flag it, but it reaches the platform
                // and raises PropertyChanged only when it is a valid version and the platform is
                // still held.
                mMinVersion = value;
                if (value.IsValidVersion() == true && mPlatform != null)
                {
                    mPlatform.MinVersion = value;
                    this.NotifyPropertyChanged("MinVersion");
                }
            }
        }

        public string MaxVersion
        {
            get
            {
                return mMaxVersion;
            }
            set
            {
                // Same rule as MinVersion.
                mMaxVersion = value;
                if (value.IsValidVersion() == true && mPlatform != null)
                {
                    mPlatform.MaxVersion = value;
                    this.NotifyPropertyChanged("MaxVersion");
                }
            }
        }

        public TargetPlatformViewModel(IAdvinstDataProvider aDataProvider, IUwpPlatform aPlatform, Func<bool> aRevertUncheck) : base(aDataProvider)
        {
            mPlatform = aPlatform;
            mRevertUncheck = aRevertUncheck;
            // aPlatform must not be null here, since its versions are read directly; the null
            // checks elsewhere cover the state after ReleaseData.
            mMinVersion = mPlatform.MinVersion;
            mMaxVersion = mPlatform.MaxVersion;
        }

        /// <summary>
        /// The field is cleared after release, so a second call does nothing.
        /// </summary>
        protected override void ReleaseData()
        {
            if (mPlatform != null && Marshal.IsComObject(mPlatform))
            {
                Marshal.ReleaseComObject(mPlatform);
                mPlatform = null;
            }
        }

        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);
            ReleaseData();
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "IsChecked":
                        // The owner's callback decides; UwpViewModel passes one that is true when
                        // no platform is checked.
                        if (mRevertUncheck())
                            return AppResources.MsgUwpPlatformConstraint;
                        break;
                    case "MinVersion":
                        if (!MinVersion.IsValidVersion())
                            return AppResources.InvalidVersionFormat;
                        break;
                    case "MaxVersion":
                        if (!MaxVersion.IsValidVersion())
                            return AppResources.InvalidVersionFormat;
                        break;
                }
                return null;
            }
        }
    }
}
