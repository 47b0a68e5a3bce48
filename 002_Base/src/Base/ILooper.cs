/*
 * Contract for objects advanced by elapsed-interval ticks until IsFinished.
 */
namespace Base
{
    public interface ILooper
    {
        bool IsFinished { get; }
        void Breathe(int interval);
    }
}
