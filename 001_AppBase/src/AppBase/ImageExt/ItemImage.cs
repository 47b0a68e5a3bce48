/*
 * Adds format tracking to a pooled network image: FormatState and DestUrl, together with HasImage,
 * decide whether the image still needs downloading, formatting or uploading.
 */
using System;

namespace AppBase.ImageExt
{
    using Base;


    // 详见 AppBase.ImageExt.RichImage
    public sealed class ItemImage : RichNetImage
    {
        public enum EFormatState
        {
            UnFormat,
            Passed,
            UnPassed,
        }

        // 流程: UnFormat -> (Passed | UnPassed), Passed -> Uploaded
        public EFormatState FormatState;
        public string DestUrl;

        public bool FormatPassed => (FormatState == EFormatState.Passed);
        public bool FormatUnPassed => (FormatState == EFormatState.UnPassed);
        public bool NeedDownload => (!HasImage && FormatState == EFormatState.UnFormat); // 等待下载的UnF
        public bool NeedFormat => (HasImage && FormatState == EFormatState.UnFormat); // 等待格式化的UnF
        /// <summary>
        /// An upload is pending once the image has passed formatting while DestUrl is still empty;
        /// setting DestUrl clears it.
        /// </summary>
        public bool NeedUpload => (HasImage && FormatState == EFormatState.Passed && String.IsNullOrEmpty(DestUrl));

        public override string ToString()
        {
            return $"{SrcUrl}, {Width}x{Height}, {DestUrl}";
        }

    }
}
