// Stand-in for the MVVM Light Toolkit (GalaSoft.MvvmLight), which no package registry here serves.
// It holds only the members that MetaVideoEditorEvolved calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Cleanup()
        {
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

#pragma warning disable 67
        /// <summary>
        /// This stub never raises the event, so bound controls are not told to requery CanExecute;
        /// MVVM Light for WPF forwards this event to CommandManager.RequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged;
#pragma warning restore 67

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute();
        }

        public void Execute(object parameter)
        {
            if (this.CanExecute(parameter))
            {
                this.execute();
            }
        }
    }
}

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        private static readonly Messenger DefaultInstance = new Messenger();

        private readonly List<KeyValuePair<Type, Delegate>> recipients = new List<KeyValuePair<Type, Delegate>>();

        public static Messenger Default
        {
            get { return DefaultInstance; }
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (this.recipients)
            {
                // This stub ignores the recipient and holds the action strongly, unlike MVVM
                // Light, which tracks registrations per recipient through weak references.
                this.recipients.Add(new KeyValuePair<Type, Delegate>(typeof(TMessage), action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Delegate> actions;
            lock (this.recipients)
            {
                actions = this.recipients.Where(r => r.Key == typeof(TMessage)).Select(r => r.Value).ToList();
            }

            foreach (Action<TMessage> action in actions)
            {
                action(message);
            }
        }
    }
}

namespace GalaSoft.MvvmLight.Threading
{
    public class ContextDispatcher
    {
        private readonly SynchronizationContext context;

        public ContextDispatcher(SynchronizationContext context)
        {
            this.context = context;
        }

        public object Invoke(Delegate method)
        {
            object result = null;
            this.context.Send(state => result = method.DynamicInvoke(), null);
            return result;
        }
    }

    public static class DispatcherHelper
    {
        public static ContextDispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            // MVVM Light captures Dispatcher.CurrentDispatcher here instead; this stub's fallback
            // context runs Send inline on the calling thread.
            UIDispatcher = new ContextDispatcher(SynchronizationContext.Current ?? new SynchronizationContext());
        }
    }
}
