using System.Collections.Generic;

namespace Base
{
    public class TResult
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }

        public TResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public static TResult Error(string message)
        {
            return new TResult(false, message);
        }

        public static TResult Succeed(string message = null)
        {
            return new TResult(true, message);
        }

        public static implicit operator bool(TResult result)
        {
            return result != null && result.Success;
        }
    }

    public class TRetInfo<T>
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }
        public T Result { get; private set; }

        public TRetInfo(bool success, string message, T result)
        {
            Success = success;
            Message = message;
            Result = result;
        }

        public static implicit operator TRetInfo<T>(string error)
        {
            return new TRetInfo<T>(false, error, default(T));
        }

        public static implicit operator TRetInfo<T>(T result)
        {
            return new TRetInfo<T>(true, null, result);
        }

        public static implicit operator bool(TRetInfo<T> retInfo)
        {
            return retInfo != null && retInfo.Success;
        }
    }

    public class TRetList<T> : TRetInfo<List<T>>
    {
        public TRetList(bool success, string message, List<T> result) : base(success, message, result)
        {
        }
    }
}
