// Replacement for I2 Localization's LocalizationParamsManager (I2.Loc): puts each parameter's value in place of {[NAME]} in the Text on its object
// (a Text with no template shows the values).
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class LocalizationParamsManager : MonoBehaviour
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private string template;

        // There are no translations, so localize changes nothing. The Text's first content is the template.
        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            values[ParamName] = ParamValue ?? string.Empty;
            Text label = GetComponent<Text>();
            if (label == null)
            {
                return;
            }
            if (template == null)
            {
                template = label.text ?? string.Empty;
            }
            // A Text that holds no template shows the values themselves.
            if (template.Length == 0)
            {
                label.text = string.Join(" ", values.Values);
                return;
            }
            StringBuilder text = new StringBuilder(template);
            foreach (KeyValuePair<string, string> parameter in values)
            {
                text.Replace("{[" + parameter.Key + "]}", parameter.Value);
            }
            label.text = text.ToString();
        }
    }
}
