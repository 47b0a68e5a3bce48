namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 通过代理获取分析结果，例如千牛上传商品信息使用代理获取商品
    /// </summary>
    public class AnalyzeMethodProxy : AnalyzeMethodDefault
    {
    }
}
