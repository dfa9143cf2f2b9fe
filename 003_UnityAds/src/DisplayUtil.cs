/*
 * Classifies the device as desktop, phone or tablet and decides whether its screen counts as
 * retina. It reads Unity's SystemInfo and Screen once and caches each answer in a static field.
 * The Emulate methods overwrite those caches, so after either is called, later reads return the
 * forced value instead of the measured one.
 */
using UnityEngine;

namespace Unity.Ads
{
    internal static class DisplayUtil
    {
        public const string kDisplayClassDesktop = "desktop";
        public const string kDisplayClassPhone = "phone";
        public const string kDisplayClassTablet = "tablet";

        const int kMinTabletScreenInches = 6;
        const int kMinRetinaDisplayDpi = 200;

        static string m_DisplayClass;
        static bool? m_RetinaDisplay;

        public static string displayClass
        {
            get
            {
                if (m_DisplayClass == null)
                {
                    // Console and Desktop map to desktop and Handheld is measured, while any other
                    // device type keeps its enum name as is, such as Unknown.
                    switch (SystemInfo.deviceType)
                    {
                        case DeviceType.Console:
                        case DeviceType.Desktop:
                            m_DisplayClass = kDisplayClassDesktop;
                            break;
                        case DeviceType.Handheld:
                            m_DisplayClass = calculateDisplayClass();
                            break;
                        default:
                            m_DisplayClass = SystemInfo.deviceType.ToString();
                            break;
                    }
                }
                return m_DisplayClass;
            }
        }

        public static bool retina
        {
            get
            {
                if (m_RetinaDisplay != null)
                {
                    return (bool)m_RetinaDisplay;
                }
                else
                {
                    // The test is strictly above 200 dpi, so a 200-dpi screen is not retina.
                    m_RetinaDisplay = Screen.dpi > kMinRetinaDisplayDpi;
                }

                return (bool)m_RetinaDisplay;
            }
        }

        public static void EmulateDisplayClass(EmulatedDisplayClass displayClass)
        {
            // Lowercasing the enum name yields tablet or phone, which matches the class constants.
            m_DisplayClass = System.Enum.GetName(typeof (EmulatedDisplayClass), displayClass).ToLower();
        }

        public static void EmulateRetinaDisplay(bool retinaDisplay)
        {
            m_RetinaDisplay = retinaDisplay;
        }

        static string calculateDisplayClass()
        {
            string result;

            // Unity reports a dpi of 0 when the density is unknown, so no size can be measured and
            // phone is assumed.
            if (Screen.dpi > 0)
            {
                float screenHeightInches = Screen.height / Screen.dpi;
                float screenWidthInches = Screen.width / Screen.dpi;
                // Diagonal in inches: 1536x2048 at 264 dpi is about 9.7, which makes a tablet, and
                // 1080x1920 at 400 dpi is about 5.5, which makes a phone.
                float diagonalSize = Mathf.Sqrt(Mathf.Pow(screenWidthInches, 2) + Mathf.Pow(screenHeightInches, 2));

                result = (diagonalSize >= kMinTabletScreenInches) ? kDisplayClassTablet : kDisplayClassPhone;
            }
            else
            {
                result = kDisplayClassPhone;
            }

            Log.Debug("Using {0} display class for {1} (height={2}, width={3}, dpi={4})", result, SystemInfo.deviceType, Screen.height, Screen.width, Screen.dpi);

            return result;
        }
    }
}
