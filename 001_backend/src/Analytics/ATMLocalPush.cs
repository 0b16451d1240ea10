/*
 * Value type describing a scheduled local push; every field, times and offset included, is a
 * string.
 */
namespace Analytics
{
    public struct ATMLocalPush
    {
        public string pushID;
        public string pushLanguage;
        public string pushTargetPopup;
        public string pushSetAt;
        public string pushTriggerAt;
        public string pushTimeOffset;
        public string pushTargetSpace;
    }
}
