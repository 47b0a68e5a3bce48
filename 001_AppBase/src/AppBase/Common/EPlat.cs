namespace AppBase.Common
{
    public enum EPlat
    {
        Unknown,
        PinDD,
        TaoBao,
        I688,
        Alimama,
        DuoDuo,
        WeiDian,
    }
}
