namespace Jalvanor.Erp.Models.Entites
{
    using System;
    using FreeSql.DataAnnotations;
    using Jalvanor.Erp.Models.Entites.Base;
    using System.ComponentModel;

    /// <summary>
    /// 健康检查实体
    /// 字段名  数据类型    大小  默认值   允许为空  注释
    ///  Age Integer     Y   年龄
    ///  AllFours    String  32      Y   四肢
    ///  BChao   String  64      Y   B超
    ///  BloodRT  String  64      Y   血常规
    ///  BloodType   String  10      Y   血型
    ///  CFactor String  32      Y   C类检查接触因素
    ///  CheckDate   DateTime        Y   检查日期
    ///  CheckStyle  String  10      Y   检查类型
    ///  Code    String  10      Y   编号
    ///  ColorVision String  64      Y   色觉
    ///  EarLeft String  10      Y   左耳听力
    ///  EarRight    String  10      Y   右耳听力
    ///  ECG String  64      Y   心电图
    ///  Employer    String  32      Y   就业单位
    ///  EmployerHistory String  32      Y   职业史
    ///  EyeLeft String  10      Y   左眼视力
    ///  EyeRight    String  10      Y   右眼视力
    ///  FileName    String  64      Y   图片
    ///  FirstSign   String  32      Y   一般检查以及内外科医生签名
    ///  HBsAg   String  10      Y   HBsAg
    ///  Heart   String  32      Y   心
    ///  Height  String  32      Y   身高
    ///  Hospital    String  64      Y   医院
    ///  IdentityCard    String  32      Y   身份证/暂住证号
    ///  Kpa String  32      Y   血压
    ///  Liver   String  32      Y   肝
    ///  Lungs   String  32      Y   肺
    ///  LymphGland  String  32      Y   淋巴结
    ///  MedicalHistory  String  64      Y   既往病史
    ///  Nerve   String  32      Y   神经系
    ///  Other   String  64      Y   其他
    ///  Pulse   String  32      Y   脉搏
    ///  Rays    String  64      Y   胸透
    ///  Result  String  128     Y   检查结论
    ///  SecondSign  String  32      Y   检查结论处医生签名论
    ///  Sex String  10      Y   性别
    ///  SGPT     String  10      Y   SGPT
    ///  Skin    String  32      Y   皮肤
    ///  Spleen  String  32      Y   脾
    ///  StoolCheck  String  64      Y   粪检
    ///  Thyroid String  32      Y   甲状腺
    ///  UrineRT    String  64      Y   尿常规
    ///  UserID  String  36      Y   员工编号
    ///  UserName    String  10      Y   员工姓名
    ///  Weight  String  32      Y   体重
    ///  WorkStyle   String  20      Y   工种
    /// </summary>
    [Table(Name = "qwx_gsp_bodycheck")]
    public class GspBodycheckEntity : BaseEntity
    {
        /// <summary>
        /// 年龄
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("年龄")]
        public int Age { get; set; }

        /// <summary>
        /// 四肢
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("四肢")]
        public string AllFours { get; set; }

        /// <summary>
        /// B超
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("B超")]
        public string BChao { get; set; }

        /// <summary>
        /// 血常规
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("血常规")]
        public string BloodRT { get; set; }

        /// <summary>
        /// 血型
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("血型")]
        public string BloodType { get; set; }

        /// <summary>
        /// C类检查接触因素
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("C类检查接触因素")]
        public string CFactor { get; set; }

        /// <summary>
        /// 检查日期
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        [Description("检查日期")]
        public DateTime? CheckDate { get; set; }

        /// <summary>
        /// 检查类型
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("检查类型")]
        public string CheckStyle { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("编号")]
        public string Code { get; set; }

        /// <summary>
        /// 色觉
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("色觉")]
        public string ColorVision { get; set; }

        /// <summary>
        /// 左耳听力
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("左耳听力")]
        public string EarLeft { get; set; }

        /// <summary>
        /// 右耳听力
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("右耳听力")]
        public string EarRight { get; set; }

        /// <summary>
        /// 心电图
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("心电图")]
        public string ECG { get; set; }

        /// <summary>
        /// 就业单位
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("就业单位")]
        public string Employer { get; set; }

        /// <summary>
        /// 职业史
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("职业史")]
        public string EmployerHistory { get; set; }

        /// <summary>
        /// 左眼视力
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("左眼视力")]
        public string EyeLeft { get; set; }

        /// <summary>
        /// 右眼视力
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("右眼视力")]
        public string EyeRight { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("图片")]
        public string FileName { get; set; }

        /// <summary>
        /// 一般检查以及内外科医生签名
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("一般检查以及内外科医生签名")]
        public string FirstSign { get; set; }

        /// <summary>
        /// HBsAg
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("HBsAg")]
        public string HBsAg { get; set; }

        /// <summary>
        /// 心
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("心")]
        public string Heart { get; set; }

        /// <summary>
        /// 身高
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("身高")]
        public string Height { get; set; }

        /// <summary>
        /// 医院
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("医院")]
        public string Hospital { get; set; }

        /// <summary>
        /// 身份证/暂住证号
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("身份证/暂住证号")]
        public string IdentityCard { get; set; }

        /// <summary>
        /// 血压
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("血压")]
        public string Kpa { get; set; }

        /// <summary>
        /// 肝
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("肝")]
        public string Liver { get; set; }

        /// <summary>
        /// 肺
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("肺")]
        public string Lungs { get; set; }

        /// <summary>
        /// 淋巴结
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("淋巴结")]
        public string LymphGland { get; set; }

        /// <summary>
        /// 既往病史
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("既往病史")]
        public string MedicalHistory { get; set; }

        /// <summary>
        /// 神经系
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("神经系")]
        public string Nerve { get; set; }

        /// <summary>
        /// 其他
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("其他")]
        public string Other { get; set; }

        /// <summary>
        /// 脉搏
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("脉搏")]
        public string Pulse { get; set; }

        /// <summary>
        /// 胸透
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("胸透")]
        public string Rays { get; set; }

        /// <summary>
        /// 检查结论
        /// </summary>
        [Column(StringLength = 128, IsNullable = true)]
        [Description("检查结论")]
        public string Result { get; set; }

        /// <summary>
        /// 检查结论处医生签名论
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("检查结论处医生签名论")]
        public string SecondSign { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("性别")]
        public string Sex { get; set; }

        /// <summary>
        /// SGPT
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("SGPT")]
        public string SGPT { get; set; }

        /// <summary>
        /// 皮肤
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("皮肤")]
        public string Skin { get; set; }

        /// <summary>
        /// 脾
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("脾")]
        public string Spleen { get; set; }

        /// <summary>
        /// 粪检
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("粪检")]
        public string StoolCheck { get; set; }

        /// <summary>
        /// 甲状腺
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("甲状腺")]
        public string Thyroid { get; set; }

        /// <summary>
        /// 尿常规
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("尿常规")]
        public string UrineRT { get; set; }

        /// <summary>
        /// 员工编号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("员工编号")]
        public string UserID { get; set; }

        /// <summary>
        /// 员工姓名
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("员工姓名")]
        public string UserName { get; set; }

        /// <summary>
        /// 体重
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("体重")]
        public string Weight { get; set; }

        /// <summary>
        /// 工种
        /// </summary>
        [Column(StringLength = 20, IsNullable = true)]
        [Description("工种")]
        public string WorkStyle { get; set; }
    }
}
