/*
 * Watch of a parameter read and written over an HTTP API (pGDx, Welsalia, c.pCO web). The derived
 * watch sets HttpSection, which joins the sections its BaseHttpManager polls; when the manager
 * sets a new value on the section, HttpSection_PropertyChanged parses it with TryParse and records
 * it. Write queues a section with the value for the manager's next polling cycle.
 */
using System.ComponentModel;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Http
{
    /// <summary>
    /// Watch of a parameter polled by a <see cref="BaseHttpManager"/>
    /// </summary>
    public abstract class BaseHttpWatch : Watch
    {
        #region Fields

        /// <summary>
        /// The manager that polls and writes the section
        /// </summary>
        protected readonly BaseHttpManager baseHttpManager;

        /// <summary>
        /// The parameter watched
        /// </summary>
        protected readonly ParameterInfo parameterInfo;

        private HttpSection httpSection;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the watch of the parameter
        /// </summary>
        /// <param name="baseHttpManager">The manager that polls the parameter</param>
        /// <param name="parameterInfo">The parameter</param>
        protected BaseHttpWatch(BaseHttpManager baseHttpManager, ParameterInfo parameterInfo)
        {
            this.baseHttpManager = baseHttpManager;
            this.parameterInfo = parameterInfo;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Data kind of the parameter
        /// </summary>
        public DataKind DataKind => parameterInfo.DataKind;

        /// <summary>
        /// The section polled for the parameter: setting it replaces the previous one in the manager's polling
        /// </summary>
        public HttpSection HttpSection
        {
            get => httpSection;
            set
            {
                if (httpSection != null)
                {
                    baseHttpManager.RemoveSection(httpSection);
                }

                httpSection = value;
                if (httpSection != null)
                {
                    baseHttpManager.AddSection(httpSection);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parses a value received from the API
        /// </summary>
        /// <param name="val">The value received</param>
        /// <param name="result">The value parsed, null when none was received</param>
        /// <returns>False when the value is not of the parameter's data kind</returns>
        public abstract bool TryParse(object val, out ValueUnion? result);

        /// <summary>
        /// Queues the value for writing at the next polling cycle
        /// </summary>
        /// <returns>True when queued</returns>
        public abstract bool Write(object val);

        /// <summary>
        /// Queues the value, as the object of the parameter's data kind, for writing
        /// </summary>
        public override bool Write(ValueUnion value)
        {
            return Write(value.ToObject(DataKind));
        }

        /// <summary>
        /// Gives the last value read
        /// </summary>
        public override bool Read(out ValueUnion value)
        {
            var last = Values.LastOrDefault()?.Value;
            value = last ?? new ValueUnion();
            return last.HasValue;
        }

        /// <summary>
        /// Records the value the manager has set on the section
        /// </summary>
        protected void HttpSection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HttpSection.Value) && TryParse(HttpSection.Value, out ValueUnion? value) && value.HasValue)
            {
                OnValueRead(value.Value);
            }
        }

        #endregion
    }
}
