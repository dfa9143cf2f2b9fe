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
            // Reads the Animator from this same GameObject.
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
            // Parses with the current culture, so a decimal separator may differ by device; bad
            // text throws FormatException.
            return float.Parse(value);
        }
 
        private bool ValueAsBool()
        {
            // Accepts only "true" or "false", ignoring case and surrounding spaces; anything else
            // throws.
            return bool.Parse(value);
        }
    }
}
