using System;
using WAFramework;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>
    /// The borders the layout objects can use
    /// </summary>
    public class BordersComponent : Component
    {
        public BordersComponent()
        {
            GUID = new Guid("11A38B979DAC4220807B107F3B313ACE");
        }
    }
}
