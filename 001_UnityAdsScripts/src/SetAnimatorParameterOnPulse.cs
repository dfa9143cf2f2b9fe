/*
 * On a pulse, sets one parameter on this object's Animator. For Trigger it fires the trigger and
 * ignores value; for Bool and Float it parses the value text first and assigns the result.
 */
using System.Globalization;
using UnityEngine;
 
namespace Unity.Ads.Scripts
{
    public class SetAnimatorParameterOnPulse : CanReceivePulse
    {
        public enum ParameterType
        {
            Trigger,
            Bool,
            Float,
        }
 
        public ParameterType parameterType;
        public string parameterName;
        public string value;
 
        protected override void ActOnPulse()
        {
            // The Animator is looked up on every pulse, so one added or replaced at runtime is
            // picked up.
            var animator = GetComponent<Animator>();
            switch (parameterType)
            {
                case ParameterType.Trigger:
                    animator.SetTrigger(parameterName);
                    break;
                case ParameterType.Bool:
                    animator.SetBool(parameterName, ValueAsBool());
                    break;
                case ParameterType.Float:
                    animator.SetFloat(parameterName, ValueAsFloat());
                    break;
                default:
                    break;
            }
        }
 
        private float ValueAsFloat()
        {
            // The value is written with a dot whatever the device's culture; bad text throws
            // FormatException.
            return float.Parse(value, CultureInfo.InvariantCulture);
        }
 
        /// <summary>
        /// Accepts "true" or "false" in any letter case, with surrounding whitespace; any other
        /// text throws FormatException before the Animator is touched.
        /// </summary>
        private bool ValueAsBool()
        {
            return bool.Parse(value);
        }
    }
}
