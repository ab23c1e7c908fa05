// Stand-in for DevExpress (MVVM framework), written from this program's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Mvvm
{
    /// <summary>
    /// Delivers each message synchronously, in registration order, to the actions registered for
    /// exactly its type. Recipients are held for the program's lifetime.
    /// </summary>
    public class Messenger
    {
        private readonly List<(object Recipient, Type Type, Delegate Action)> _registrations = new List<(object, Type, Delegate)>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_registrations) _registrations.Add((recipient, typeof(TMessage), action));
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Action<TMessage>> actions;
            lock (_registrations) actions = _registrations.Where(r => r.Type == typeof(TMessage)).Select(r => (Action<TMessage>)r.Action).ToList();
            actions.ForEach(a => a(message));
        }
    }
}
