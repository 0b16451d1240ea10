/*
 * Base for callback results: success is derived from the stored error text, so a null or empty
 * error means success and any other text means failure.
 */
using System;
using System.Text;

namespace IAPC.Metro.Util
{
    public class BaseOfCallbackTemplate
    {
        #region Properties
        public string Error { get { return error; } }
        public bool IsSuccess { get { return string.IsNullOrEmpty(error); } }
        /// <summary>
        /// Maps IsSuccess onto the enum, for example an error of "timeout" gives Error and a null
        /// error gives Success.
        /// </summary>
        [Obsolete("Use IsSuccess property")]
        public ResultTypes Result { get { return IsSuccess == false ? ResultTypes.Error : ResultTypes.Success; } }
        #endregion

        #region variable
        protected string error;
        #endregion


        #region Constructor
        internal BaseOfCallbackTemplate(string error)
        {
            this.error = error;
        } 
        #endregion


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("IsSuccess : {0}", IsSuccess));
            // A null error prints as empty text so the line is still written.
            sb.AppendLine(string.Format("Error : {0}", error == null ? string.Empty : error));
            return sb.ToString();
        }

        public enum ResultTypes
        {
            Error = 0,
            Success = 1
        }
    }
}
