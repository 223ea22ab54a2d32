namespace Lantavia.Core.Models.Excel
{
    /// <summary>
    /// Model که نشون میده هر ستون اکسل به چه فیلدی اشاره داره
    /// مثلا: ستون A = تاریخ
    /// </summary>
    public class ExcelColumnMappingModel
    {
        /// <summary>
        /// نام ستون در اکسل (مثلا "A" یا "کد حساب")
        /// </summary>
        public string CodeHesabColumn { get; set; }
        public string TarikhColumn { get; set; }
        public string ShomareSanadColumn { get; set; }
        public string SharhColumn { get; set; }//new col mitone null bashe
        /// <summary>
        /// بدهکار  - در اکسل مبلغ اسمشو گذاشتبم
        /// </summary>
        public string BedColumn { get; set; }

        /// <summary>
        /// بستانکار  - در اکسل مبلغ اسمشو گذاشتبم
        /// </summary>
        public string BesColumn { get; set; }
    }
}
