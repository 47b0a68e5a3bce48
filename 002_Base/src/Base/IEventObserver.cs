/*
 * One-method contract that lets subscription holders query an observer's liveness.
 */
using Newtonsoft.Json;

namespace Base
{
    public interface IEventObserver
    {
        //订阅后返回是否可以被抹除订阅
        bool IsObserverAlive();
    }
}
