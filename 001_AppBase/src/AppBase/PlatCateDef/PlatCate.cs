namespace AppBase.PlatCateDef
{
    using System.Collections.Generic;
    using AppBase.Common;

    /// <summary>
    /// 平台类目
    /// </summary>
    public class PlatCate
    {
        public string Id;
    }

    /// <summary>
    /// 平台类目树, 从程序config目录下的类目表(id,name,parent_id)读取
    /// </summary>
    public class PlatCateTree
    {
        private Dictionary<string, PlatCate> Cates = new Dictionary<string, PlatCate>();

        public PlatCateTree(string fileName)
        {
            var reader = new CsvFileReader(UtilFolder.Config + "/" + fileName, true);
            for (int i = 0; i < reader.RecordNumber; i++)
            {
                var cate = new PlatCate { Id = reader.GetString(i, "id") };
                Cates[cate.Id] = cate;
            }
        }

        public PlatCate GetCate(string id)
        {
            PlatCate cate;
            return id != null && Cates.TryGetValue(id, out cate) ? cate : null;
        }
    }

    public class TaoBaoCateTree : PlatCateTree
    {
        public static TaoBaoCateTree Instance { get; } = new TaoBaoCateTree();

        private TaoBaoCateTree() : base("taobao_cate.csv")
        {
        }
    }

    public class PinDDCateTree : PlatCateTree
    {
        public static PinDDCateTree Instance { get; } = new PinDDCateTree();

        private PinDDCateTree() : base("pindd_cate.csv")
        {
        }
    }
}
