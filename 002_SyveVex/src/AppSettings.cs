/*
 * Holds the rotation and template choices with their defaults: rotation enabled, about the Y axis,
 * by 3π/2 radians, plus a template filename taken from the plug-in's translations. The default
 * template string is cached in a static field, so all instances share a single lookup.
 */
using System;

namespace SyveVex
{
    public class AppSettings
    {
        public enum RotationType :int{
            XAxis,
            YAxis,
            ZAxis
        };

        private bool m_enableRotation;
        private RotationType m_rotationType;
        private double m_rotationAngle;
        private static string s_defaultTemplate;
        private string m_templateFilename;

        public bool EnableRotation {
            get {
                return m_enableRotation;
            }
            set  {
                m_enableRotation = value; 
            }
        }
        public RotationType Rotation {
            get {
                return m_rotationType;
            }
            set  {
                m_rotationType = value; 
            }
        }
        
        public double RotationAngle {
            get {
                return m_rotationAngle;
            }
            set {
                m_rotationAngle = value;
            }
        }

        public string TemplateFilename {
            get {
                return m_templateFilename;
            }
            set {
                m_templateFilename = value;
            }
        }

        public AppSettings() {
            m_enableRotation = true;
            m_rotationType = RotationType.YAxis;
            // 3π/2 radians is 270 degrees.
            m_rotationAngle = (3 * Math.PI) / 2.0;
            m_templateFilename = defaultTemplate();
        }

        private string defaultTemplate() {
            // The translation is looked up only while the cache is null, so a null result is
            // fetched again by the next constructor.
            if (s_defaultTemplate == null) {
                s_defaultTemplate = PlugIn.Instance.Translations.get("BCL.DefaultTemplate");
            }
            return s_defaultTemplate;
        }

    }
}
