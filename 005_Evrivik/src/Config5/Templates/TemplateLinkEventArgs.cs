using System;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Defines the event arguments for a <see cref="MonitoringTemplate.TemplateLink"/> event.
    /// </summary>
    public class TemplateLinkEventArgs : EventArgs
    {
        /// <summary>
        /// Both templates are set once in the constructor; there are no setters.
        /// </summary>
        private ConfigurationTemplate currentTemplate;
        private ConfigurationTemplate newTemplate;

        /// <summary>
        /// Creates a new instance of <see cref="TemplateLinkEventArgs"/>.
        /// </summary>
        /// <param name="currentTemplate">Current <see cref="ConfigurationTemplate"/>.</param>
        /// <param name="newTemplate">New <see cref="ConfigurationTemplate"/>.</param>
        public TemplateLinkEventArgs(ConfigurationTemplate currentTemplate, ConfigurationTemplate newTemplate)
        {
            // Either argument may be null; the constructor does not check them.
            this.currentTemplate = currentTemplate;
            this.newTemplate = newTemplate;
        }

        /// <summary>
        /// Gets the current <see cref="ConfigurationTemplate"/>.
        /// </summary>
        public ConfigurationTemplate CurrentTemplate
        {
            get
            {
                return this.currentTemplate;
            }
        }

        /// <summary>
        /// Gets the new <see cref="ConfigurationTemplate"/>.
        /// </summary>
        public ConfigurationTemplate NewTemplate
        {
            get
            {
                return this.newTemplate;
            }
        }
    }
}
