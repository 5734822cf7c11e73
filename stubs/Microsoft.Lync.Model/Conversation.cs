// Stand-in for the Lync client SDK's conversations (Microsoft.Lync.Model.Conversation), part of
// the simulated client in LyncClient.cs: conversations are added and ended by hand, with the
// events that elleFen's LyncController listens to.
namespace Microsoft.Lync.Model.Conversation
{
    using System;
    using System.Collections.Generic;

    public enum ConversationState
    {
        Inactive,
        Active,
        Parked,
        Terminated,
        Invalid
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        public ConversationManagerEventArgs(Conversation conversation) { Conversation = conversation; }

        public Conversation Conversation { get; private set; }
    }

    /// <summary>
    /// Carries nothing in this stub, while the SDK's arguments give the conversation's old and new
    /// state; here a handler can only read Conversation.State.
    /// </summary>
    public class ConversationStateChangedEventArgs : EventArgs
    {
    }

    public class ConversationManager
    {
        private readonly List<Conversation> _conversations = new List<Conversation>();

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        public IList<Conversation> Conversations { get { return _conversations.AsReadOnly(); } }

        /// <summary>
        /// Starts a conversation: it is added, then becomes active.
        /// </summary>
        public Conversation AddConversation()
        {
            Conversation conversation = new Conversation(this);
            _conversations.Add(conversation);
            if (ConversationAdded != null) ConversationAdded(this, new ConversationManagerEventArgs(conversation));
            conversation.ChangeState(ConversationState.Active);
            return conversation;
        }

        internal void Remove(Conversation conversation)
        {
            if (_conversations.Remove(conversation) && ConversationRemoved != null)
                ConversationRemoved(this, new ConversationManagerEventArgs(conversation));
        }
    }

    public class Conversation
    {
        private readonly ConversationManager _manager;

        internal Conversation(ConversationManager manager)
        {
            _manager = manager;
            State = ConversationState.Inactive;
        }

        public event EventHandler<ConversationStateChangedEventArgs> StateChanged;

        public ConversationState State { get; private set; }

        public void End()
        {
            ChangeState(ConversationState.Terminated);
            _manager.Remove(this);
        }

        internal void ChangeState(ConversationState newState)
        {
            State = newState;
            if (StateChanged != null) StateChanged(this, new ConversationStateChangedEventArgs());
        }
    }
}
