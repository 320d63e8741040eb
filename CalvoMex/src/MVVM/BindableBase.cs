/*
 * Base for bindable objects that raises PropertyChanged when a property's value actually changes.
 * SetValue compares the values, stores the new one and then notifies. OnPropertyChanged decides
 * whether to raise the event directly or through the application dispatcher, based on the calling
 * thread and the invokeToUiThread flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CalvoMex.MVVM
{
    [DataContract]
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns true only when the value differed; for example, storage 5 and value 5 leave
        /// storage alone, raise nothing and return false. The property name comes from the calling
        /// member.
        /// </summary>
        protected virtual bool SetValue<T>(ref T storage, T value, bool invokeToUiThread = false, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(storage, value))
            {
                storage = value;
                OnPropertyChanged(propertyName, invokeToUiThread);
                return true;
            }
            return false;
        }

        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The expression must be a plain member access such as () => Name; any other body
            // makes this cast throw.
            var memberExpression = (MemberExpression)propertyExpression.Body;
            OnPropertyChanged(memberExpression.Member.Name);
        }

        protected void OnPropertyChanged(string propertyName, bool invokeToUiThread = false)
        {
            Dispatcher dispatcher = null;
            // Reading the dispatcher may fail outside a running application; the event is then
            // raised directly on the calling thread.
            try
            {
                dispatcher = Application.Current?.Dispatcher;
            }
            catch (Exception)
            {
                invokeToUiThread = false;
            }
            

            if (invokeToUiThread && dispatcher?.Thread == Thread.CurrentThread)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return;
            }
            // Off the dispatcher thread, the synchronous Invoke blocks the caller until the
            // handlers have run on that thread.
            if (invokeToUiThread && dispatcher != null && dispatcher.Thread != Thread.CurrentThread)
            {
                dispatcher.Invoke(new Action(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName))));
                return;
            }
            // On the dispatcher thread, Invoke runs the handlers immediately, so the effect
            // matches a direct raise.
            if (!invokeToUiThread && dispatcher != null && dispatcher.Thread == Thread.CurrentThread)
            {
                dispatcher.Invoke(new Action(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName))));
                return;
            }
            // Reached when no dispatcher exists, or when UI-thread delivery was not requested and
            // the caller is off the dispatcher thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
}
