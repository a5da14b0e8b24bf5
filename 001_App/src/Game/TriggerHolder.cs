/*
 * Carries an optional value with a one-way cancel flag: after Cancel, IsCanceled stays true and
 * the value never changes.
 */
namespace App.Game
{
    public class TriggerHolder<T>
    {
        private T value;
        private bool canceled;
        
        public T Value => value;
        public bool IsCanceled => canceled;

        public TriggerHolder()
        {
        }

        public TriggerHolder(T value)
        {
            this.value = value;
        }

        public void Cancel()
        {
            canceled = true;
        }
    }
}
