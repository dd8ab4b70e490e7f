using System;
using prirenix.Common.Options;

namespace prirenix.Common.AutomationFramework
{
    [Serializable]
    public class DemoFileProcessorOptions : OptionSet
    {
        #region BoolOption

        private bool _boolOption2;

        public bool BoolOption
        {
            get { return _boolOption2; }
            set { SetOptionsProperty(ref _boolOption2, value); }
        }

        #endregion //BoolOption

        #region IntOption

        private int _intOption2;

        public int IntOption
        {
            get { return _intOption2; }
            set { SetOptionsProperty(ref _intOption2, value); }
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
