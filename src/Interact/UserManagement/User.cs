using System;

namespace Interact.UserManagement
{
    /// <summary>
    /// A user profile offered by the user selector: its shown name, player id and the devices it
    /// plays with.
    /// </summary>
    [Serializable]
    public class User
    {
        public string name;

        public int Identifier { get; set; }

        public DisplayDevice Display { get; set; }

        public HandTracking PhysicalHand { get; set; }

        public BodyTracking Body { get; set; }

        /// <summary>
        /// Player 1 on a desktop, with controllers and no body tracking.
        /// </summary>
        public static User CreateDefault()
        {
            return new User
            {
                name = "Player 1",
                Identifier = 1,
                Display = DisplayDevice.DESKTOP,
                PhysicalHand = HandTracking.CONTROLLER,
                Body = BodyTracking.NONE,
            };
        }
    }
}
