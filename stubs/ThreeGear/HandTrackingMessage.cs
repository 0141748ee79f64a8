// Part of the ThreeGear stand-in (see HandTrackingClient.cs): the messages, one a text line.
using System;

namespace ThreeGear
{
    /// <summary>
    /// A line from the server. Its first word gives the kind: WELCOME and PINCH have their own
    /// classes, anything else stays a plain HandTrackingMessage.
    /// </summary>
    public class HandTrackingMessage
    {
        private readonly String line;

        internal HandTrackingMessage(String line)
        {
            this.line = line;
        }

        /// <summary>
        /// The line as it came from the server.
        /// </summary>
        public String Serialize()
        {
            return line;
        }

        internal static HandTrackingMessage Deserialize(String line)
        {
            switch (line.Split(' ')[0])
            {
                case "WELCOME":
                    return new WelcomeMessage(line);
                case "PINCH":
                    return new PinchMessage(line);
                default:
                    return new HandTrackingMessage(line);
            }
        }
    }

    public class WelcomeMessage : HandTrackingMessage
    {
        internal WelcomeMessage(String line) : base(line)
        {
        }
    }

    public class PinchMessage : HandTrackingMessage
    {
        internal PinchMessage(String line) : base(line)
        {
        }
    }
}
