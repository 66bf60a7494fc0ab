using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// This is a staff health-check record and is excluded from FreeSql table sync. Every measurement
/// is a free-text string, including height, weight, blood pressure and pulse, so no numeric range
/// is enforced here. Values must be parsed before they are compared. Properties have no defaults,
/// so any unset field is null. IdentityCard holds personal identity data.
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspBodycheckDto : BaseDto
{
    /// <summary>
    /// 年龄
    /// </summary>
    [Description("年龄")]
    public int Age { get; set; }
    /// <summary>
    /// 四肢
    /// </summary>
    [Description("四肢")]
    public string AllFours { get; set; }
    /// <summary>
    /// B型超声
    /// </summary>
    [Description("B超")]
    public string BChao { get; set; }
    /// <summary>
    /// 血常规
    /// </summary>
    [Description("血常规")]
    public string BloodRT { get; set; }
    /// <summary>
    /// 血型
    /// </summary>
    [Description("血型")]
    public string BloodType { get; set; }
    /// <summary>
    /// C类检查
    /// 是否有接触因素
    /// </summary>
    [Description("C类检查接触因素")]
    public string CFactor { get; set; }
    /// <summary>
    /// 检查日期
    /// </summary>
    [Description("检查日期")]
    public DateTime? CheckDate { get; set; }
    /// <summary>
    /// 检查类型
    /// </summary>
    [Description("检查类型")]
    public string CheckStyle { get; set; }
    /// <summary>
    /// 编号
    /// </summary>
    [Description("编号")]
    public string Code { get; set; }
    /// <summary>
    /// 色觉
    /// </summary>
    [Description("色觉")]
    public string ColorVision { get; set; }
    /// <summary>
    /// 左耳听力
    /// </summary>
    [Description("左耳听力")]
    public string EarLeft { get; set; }
    /// <summary>
    /// 右侧听力
    /// </summary>
    [Description("右耳听力")]
    public string EarRight { get; set; }
    /// <summary>
    /// 心电图
    /// </summary>
    [Description("心电图")]
    public string ECG { get; set; }
    /// <summary>
    /// 就业单位
    /// </summary>
    [Description("就业单位")]
    public string Employer { get; set; }
    /// <summary>
    /// 职业史
    /// </summary>
    [Description("职业史")]
    public string EmployerHistory { get; set; }
    /// <summary>
    /// 左眼视力
    /// </summary>
    [Description("左眼视力")]
    public string EyeLeft { get; set; }
    /// <summary>
    /// 右侧视力
    /// </summary>
    [Description("右眼视力")]
    public string EyeRight { get; set; }
    /// <summary>
    /// 上传体检报告附件
    /// </summary>
    [Description("图片")]
    public string FileName { get; set; }
    /// <summary>
    /// 一般检查以及内外科医生签名
    /// </summary>
    [Description("一般检查以及内外科医生签名")]
    public string FirstSign { get; set; }
    /// <summary>
    /// 乙型肝炎
    /// </summary>
    [Description("HBsAg")]
    public string HBsAg { get; set; }
    /// <summary>
    /// 心
    /// </summary>
    [Description("心")]
    public string Heart { get; set; }
    /// <summary>
    /// 身高
    /// </summary>
    [Description("身高")]
    public string Height { get; set; }
    /// <summary>
    /// 医院
    /// </summary>
    [Description("医院")]
    public string Hospital { get; set; }
    /// <summary>
    /// 身份证/暂住证号
    /// </summary>
    [Description("身份证/暂住证号")]
    public string IdentityCard { get; set; }
    /// <summary>
    /// 血压
    /// </summary>
    [Description("血压")]
    public string Kpa { get; set; }
    /// <summary>
    /// 肝
    /// </summary>
    [Description("肝")]
    public string Liver { get; set; }
    /// <summary>
    /// 肺
    /// </summary>
    [Description("肺")]
    public string Lungs { get; set; }
    /// <summary>
    /// 淋巴结
    /// </summary>
    [Description("淋巴结")]
    public string LymphGland { get; set; }
    /// <summary>
    /// 既往病史
    /// </summary>
    [Description("既往病史")]
    public string MedicalHistory { get; set; }
    /// <summary>
    /// 神经系
    /// </summary>
    [Description("神经系")]
    public string Nerve { get; set; }
    /// <summary>
    /// 其他
    /// </summary>
    [Description("其他")]
    public string Other { get; set; }
    /// <summary>
    /// 脉搏
    /// </summary>
    [Description("脉搏")]
    public string Pulse { get; set; }
    /// <summary>
    /// 胸透
    /// </summary>
    [Description("胸透")]
    public string Rays { get; set; }
    /// <summary>
    /// 检查结论
    /// </summary>
    [Description("检查结论")]
    public string Result { get; set; }
    /// <summary>
    /// 检查结论处医生签名
    /// </summary>
    [Description("检查结论处医生签名论")]
    public string SecondSign { get; set; }
    /// <summary>
    /// 性别
    /// </summary>
    [Description("性别")]
    public string Sex { get; set; }
    /// <summary>
    /// 谷丙转肽酶
    /// </summary>
    [Description("SGPT")]
    public string SGPT { get; set; }
    /// <summary>
    /// 皮肤
    /// </summary>
    [Description("皮肤")]
    public string Skin { get; set; }
    /// <summary>
    /// 脾
    /// </summary>
    [Description("脾")]
    public string Spleen { get; set; }
    /// <summary>
    /// 粪检
    /// </summary>
    [Description("粪检")]
    public string StoolCheck { get; set; }
    /// <summary>
    /// 甲状腺
    /// </summary>
    [Description("甲状腺")]
    public string Thyroid { get; set; }
    /// <summary>
    /// 尿常规
    /// </summary>
    [Description("尿常规")]
    public string UrineRT { get; set; }
    /// <summary>
    /// 员工编号
    /// </summary>
    [Description("员工编号")]
    public string UserID { get; set; }
    /// <summary>
    /// 姓名
    /// </summary>
    [Description("员工姓名")]
    public string UserName { get; set; }
    /// <summary>
    /// 体重
    /// </summary>
    [Description("体重")]
    public string Weight { get; set; }
    /// <summary>
    /// 工种
    /// </summary>
    [Description("工种")]
    public string WorkStyle { get; set; }
}
