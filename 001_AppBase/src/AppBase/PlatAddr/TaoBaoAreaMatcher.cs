namespace AppBase.PlatAddr
{
    using System;
    using Base;

    /// <summary>
    /// 淘宝四级地址匹配
    /// </summary>
    public class TaoBaoAreaMatcher
    {
        public static TaoBaoAreaMatcher Instance { get; } = new TaoBaoAreaMatcher();

        public TResult PuzzyMatch(ReceiverInfo info)
        {
            throw new NotImplementedException("issue 8: Taobao buyer H5 API and address book");
        }
    }
}
