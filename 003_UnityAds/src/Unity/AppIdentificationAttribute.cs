/*
 * Class attribute, allowed once per class and not inherited, that carries an app id and signature;
 * sourceClassName is set only by assignment.
 */
using System;

namespace Unity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class AppIdentificationAttribute : Attribute
    {
        public string id;
        public string signature;
        public string sourceClassName;

        public AppIdentificationAttribute(string id, string signature)
        {
            this.id = id;
            this.signature = signature;
        }
    }
}
