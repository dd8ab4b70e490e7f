/*
 * Serializable option set for the demo processor with a flag, a number and a text value; each
 * setter uses SetOptionsProperty, so only a real change raises PropertyChanged and marks
 * ConfigChanged.
 */
using System;
using prirenix.Common.Options;

namespace prirenix.Common.AutomationFramework
{
    [Serializable]
    public class DemoFileProcessorOptions : OptionSet
    {
        #region BoolOption

        private bool _boolOption;

        /// <summary>
        /// DemoFileProcessor.ValidateProcessorReady accepts this in place of its own
        /// ConfigurationProperty.
        /// </summary>
        public bool BoolOption
        {
            get { return _boolOption; }
            set { SetOptionsProperty(ref _boolOption, value); }
        }

        #endregion //BoolOption

        #region IntOption

        private int _intOption;

        public int IntOption
        {
            get { return _intOption; }
            set { SetOptionsProperty(ref _intOption, value); }
        }

        #endregion //IntOption

        #region StringOption

        private string _stringOption;

        public string StringOption
        {
            get { return _stringOption; }
            set { SetOptionsProperty(ref _stringOption, value); }
        }

        #endregion //StringOption


    }
}
