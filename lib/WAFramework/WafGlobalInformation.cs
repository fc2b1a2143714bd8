using System;

namespace WAFramework
{
    public delegate void WafGlobalEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Information shared by all components; they listen to ValuesUpdated.
    /// </summary>
    public class WafGlobalInformation
    {
        private static readonly WafGlobalInformation _instance = new WafGlobalInformation();

        public static WafGlobalInformation Instance
        {
            get { return _instance; }
        }

        public event WafGlobalEventHandler ValuesUpdated;

        public void OnValuesUpdated()
        {
            ValuesUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
