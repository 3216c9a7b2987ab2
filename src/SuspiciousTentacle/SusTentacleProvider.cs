/*
 * Gives this partial RoR2 content pack provider its fixed identifier string.
 */
using RoR2.ContentManagement;

namespace SuspiciousTentacle
{
    internal partial class SusTentacleProvider : RoR2.ContentManagement.IContentPackProvider
    {
        public string identifier
        {
            get
            {
                // Same value on every call.
                return "SuspiciousTentacle";
            }
        }
    }
}
