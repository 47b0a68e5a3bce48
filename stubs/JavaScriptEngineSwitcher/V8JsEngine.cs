// Stand-in for JavaScriptEngineSwitcher.Core / JavaScriptEngineSwitcher.V8 (the V8 engine cannot be had here):
// the engine hands on to Jint, a JavaScript interpreter for .NET.
using System;

namespace JavaScriptEngineSwitcher.Core
{
    public interface IJsEngine : IDisposable
    {
        void Execute(string code);
        T CallFunction<T>(string functionName, params object[] args);
    }
}

namespace JavaScriptEngineSwitcher.V8
{
    public sealed class V8JsEngine : Core.IJsEngine
    {
        private Jint.Engine Engine = new Jint.Engine();

        public void Execute(string code)
        {
            Engine.Execute(code);
        }

        public T CallFunction<T>(string functionName, params object[] args)
        {
            object ret = Engine.Invoke(functionName, args).ToObject();
            return ret is T ? (T)ret : (T)Convert.ChangeType(ret, typeof(T));
        }

        public void Dispose()
        {
            Engine.Dispose();
        }
    }
}
