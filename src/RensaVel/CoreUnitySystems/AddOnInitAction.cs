using System;
using RensaVel.CoreUnitySystems;

namespace RensaVel.CoreUnitySystems
{
    /// <summary>
    /// An InitAction for AddOn classes
    /// </summary>
    public abstract class AddOnInitAction : InitAction
    {
        /// <summary>
        /// Perform nothing really, to please the C# gods.
        /// </summary>
        protected AddOnInitAction() { }

        /// <summary>
        /// The object that this class managed/initialized.
        /// </summary>
        private Object m_initializedObject;

        /// <summary>
        /// Gets or sets the initialized object.
        /// </summary>
        /// <value>The object that was initialized by this class.</value>
        public Object InitializedObject
        {
            get { return m_initializedObject; }
            // AddOnManager records this value under its runtime type when the action completes, so
            // it must be set, non-null, before completion.
            set { m_initializedObject = value; }
        }
    }
}
