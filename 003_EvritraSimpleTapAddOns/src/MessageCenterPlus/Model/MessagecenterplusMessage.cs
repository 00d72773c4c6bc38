namespace Evritra.SimpleTapAddOns.MessageCenterPlus.Model
{
    using System.Collections;
    using Evritra.MCP.Core.Engine;

    /// <summary>
    /// The messages of Message Center Plus, loaded and saved through the engine that the view model
    /// hands in.
    /// </summary>
    public class MessagecenterplusMessage
    {
        /// <summary>The engine the messages come from and their policies go back to.</summary>
        public static CMessageEngine m_engine;

        /// <summary>Returns the engine's messages (CMessage items).</summary>
        public ArrayList GetMessages()
        {
            return m_engine.GetAllMessages();
        }

        /// <summary>Saves the users' policies of the given messages through the engine.</summary>
        public void SaveMessages(ArrayList messages)
        {
            m_engine.SaveMessages(messages);
        }
    }
}
