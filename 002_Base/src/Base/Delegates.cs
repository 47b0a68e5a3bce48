/*
 * Declares delegate shapes used across Base: BAction variants return T from zero to five
 * arguments, Action_N and Action_S take an int or a string, and the Func variants return tasks of
 * TResult, TRetInfo or TRetList.
 */
using System.Threading.Tasks;
using RestSharp;

namespace Base
{
    /// <summary>
    /// 将数量修改为指定值
    /// </summary>
    /// <param name="n">更改的个数</param>
    public delegate void Action_N(int n);
    public delegate T BAction<T>();
    public delegate T BAction<T, P>(P val);
    public delegate T BAction<T, P1, P2>(P1 val1, P2 val2);
    public delegate T BAction<T, P1, P2, P3>(P1 val1, P2 val2, P3 val3);
    public delegate T BAction<T, P1, P2, P3, P4>(P1 val1, P2 val2, P3 val3, P4 val4);
    public delegate T BAction<T, P1, P2, P3, P4, P5>(P1 val1, P2 val2, P3 val3, P4 val4, P5 val5);
    public delegate void Action_S(string str);
    public delegate Task<TResult> FuncResult();
    public delegate Task<TRetInfo<T>> FuncRetInfo<T>();
    public delegate Task<TRetList<T>> FuncRetList<T>();
}
