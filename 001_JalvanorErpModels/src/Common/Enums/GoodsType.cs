namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 商品类型
    /// </summary>
    public enum GoodsType
    {
        /// <summary>
        /// 配置商品类型
        /// </summary>
        None = 0,
        /// <summary>
        /// 西药
        /// </summary>
        XiYao =1 ,
        /// <summary>
        /// 中成药
        /// </summary>
        ZhongChengYao = 2,
        /// <summary>
        /// 中药饮片
        /// </summary>
        ZhongYaoYinPian = 3,
        /// <summary>
        /// 中草药
        /// </summary>
        ZhongCaoYao = 4,
        /// <summary>
        /// 医疗器
        /// </summary>
        YiLiaoQiXie = 5,
        /// <summary>
        /// 保健品
        /// </summary>
        BaoJianPin = 6,
        /// <summary>
        /// 食品
        /// </summary>
        ShiPin = 7,
        /// <summary>
        /// 化妆品
        /// </summary>
        HuaZhuangPin = 8,
        /// <summary>
        /// 医疗服务
        /// </summary>
        YiLiaoFuWu = 9,
        /// <summary>
        /// 消毒用品
        /// </summary>
        XiaoDuYongPin=10,
        /// <summary>
        /// 其他
        /// </summary>
        QiTa = 99,
        /// <summary>
        /// 所有
        /// </summary>
        All = 999,

        /// <summary>西药（同 XiYao）</summary>
        Pharmacy = XiYao,
        /// <summary>西药（同 XiYao）</summary>
        Medicine = XiYao,
        /// <summary>西药（同 XiYao）</summary>
        西药 = XiYao,
        /// <summary>中成药（同 ZhongChengYao）</summary>
        ChineseMedicine = ZhongChengYao,
        /// <summary>中药饮片（同 ZhongYaoYinPian）</summary>
        HerbalMedicine = ZhongYaoYinPian,
        /// <summary>中药饮片（同 ZhongYaoYinPian）</summary>
        Yinpian = ZhongYaoYinPian,
        /// <summary>中草药（同 ZhongCaoYao）</summary>
        ChineseHerbMedicine = ZhongCaoYao,
        /// <summary>中草药（同 ZhongCaoYao）</summary>
        Caoyao = ZhongCaoYao,
        /// <summary>医疗器械（同 YiLiaoQiXie）</summary>
        MedicalDevice = YiLiaoQiXie,
        /// <summary>医疗器械（同 YiLiaoQiXie）</summary>
        YliQixie = YiLiaoQiXie,
        /// <summary>保健品（同 BaoJianPin）</summary>
        HealthProduct = BaoJianPin,
        /// <summary>保健品（同 BaoJianPin）</summary>
        Baojian = BaoJianPin,
        /// <summary>食品（同 ShiPin）</summary>
        Food = ShiPin,
        /// <summary>化妆品（同 HuaZhuangPin）</summary>
        Cosmetic = HuaZhuangPin,
        /// <summary>医疗服务（同 YiLiaoFuWu）</summary>
        MedicalService = YiLiaoFuWu,
        /// <summary>医疗服务（同 YiLiaoFuWu）</summary>
        Service = YiLiaoFuWu,
        /// <summary>消毒用品（同 XiaoDuYongPin）</summary>
        Sterilisationproducts = XiaoDuYongPin,
        /// <summary>消毒用品（同 XiaoDuYongPin）</summary>
        Xidu = XiaoDuYongPin,
        /// <summary>其他（同 QiTa）</summary>
        Others = QiTa,
        /// <summary>其他（同 QiTa）</summary>
        Qita = QiTa,

        /// <summary>
        /// 保健食品
        /// </summary>
        保健食品 = 11,

        /// <summary>同 XiYao</summary>
        Xiyao = XiYao,
        /// <summary>同 XiYao</summary>
        Western = XiYao,
        /// <summary>同 XiYao</summary>
        WesternMedicine = XiYao,
        /// <summary>同 XiYao</summary>
        西药药品 = XiYao,
        /// <summary>同 XiYao</summary>
        药品12 = XiYao,
        /// <summary>同 XiYao</summary>
        BiologicalProduct = XiYao,
        /// <summary>同 ZhongChengYao</summary>
        Zhongchengyao = ZhongChengYao,
        /// <summary>同 ZhongChengYao</summary>
        ChinesePatent = ZhongChengYao,
        /// <summary>同 ZhongChengYao</summary>
        ChinesePatentMedicine = ZhongChengYao,
        /// <summary>同 ZhongChengYao</summary>
        PatentMedicine = ZhongChengYao,
        /// <summary>同 ZhongChengYao</summary>
        中成药 = ZhongChengYao,
        /// <summary>同 ZhongChengYao</summary>
        药品13 = ZhongChengYao,
        /// <summary>同 ZhongYaoYinPian</summary>
        Zhongyaoyinpian = ZhongYaoYinPian,
        /// <summary>同 ZhongYaoYinPian</summary>
        YinPian = ZhongYaoYinPian,
        /// <summary>同 ZhongYaoYinPian</summary>
        Herbs = ZhongYaoYinPian,
        /// <summary>同 ZhongYaoYinPian</summary>
        中药饮片 = ZhongYaoYinPian,
        /// <summary>同 ZhongYaoYinPian</summary>
        饮片 = ZhongYaoYinPian,
        /// <summary>同 ZhongCaoYao</summary>
        Zhongcaoyao = ZhongCaoYao,
        /// <summary>同 ZhongCaoYao</summary>
        ChineseHerbalMedicine = ZhongCaoYao,
        /// <summary>同 ZhongCaoYao</summary>
        Chinesemedical = ZhongCaoYao,
        /// <summary>同 ZhongCaoYao</summary>
        ZhongYaoCai = ZhongCaoYao,
        /// <summary>同 ZhongCaoYao</summary>
        中草药 = ZhongCaoYao,
        /// <summary>同 ZhongCaoYao</summary>
        中药材 = ZhongCaoYao,
        /// <summary>同 YiLiaoQiXie</summary>
        Qixie = YiLiaoQiXie,
        /// <summary>同 YiLiaoQiXie</summary>
        QiXie = YiLiaoQiXie,
        /// <summary>同 YiLiaoQiXie</summary>
        医疗器械 = YiLiaoQiXie,
        /// <summary>同 YiLiaoQiXie</summary>
        器械 = YiLiaoQiXie,
        /// <summary>同 BaoJianPin</summary>
        Baojianpin = BaoJianPin,
        /// <summary>同 BaoJianPin</summary>
        BaoJian = BaoJianPin,
        /// <summary>同 BaoJianPin</summary>
        HealthFood = BaoJianPin,
        /// <summary>同 BaoJianPin</summary>
        Healthcare = BaoJianPin,
        /// <summary>同 BaoJianPin</summary>
        保健品 = BaoJianPin,
        /// <summary>同 BaoJianPin</summary>
        保健 = BaoJianPin,
        /// <summary>同 ShiPin</summary>
        Shipin = ShiPin,
        /// <summary>同 ShiPin</summary>
        食品 = ShiPin,
        /// <summary>同 HuaZhuangPin</summary>
        Huazhuangpin = HuaZhuangPin,
        /// <summary>同 HuaZhuangPin</summary>
        Cosmetics = HuaZhuangPin,
        /// <summary>同 HuaZhuangPin</summary>
        化妆品 = HuaZhuangPin,
        /// <summary>同 YiLiaoFuWu</summary>
        Yiliaofuwu = YiLiaoFuWu,
        /// <summary>同 YiLiaoFuWu</summary>
        医疗服务 = YiLiaoFuWu,
        /// <summary>同 XiaoDuYongPin</summary>
        Xiaoduyongpin = XiaoDuYongPin,
        /// <summary>同 XiaoDuYongPin</summary>
        XiaoDu = XiaoDuYongPin,
        /// <summary>同 XiaoDuYongPin</summary>
        Disinfectant = XiaoDuYongPin,
        /// <summary>同 XiaoDuYongPin</summary>
        DisinfectionSterilization = XiaoDuYongPin,
        /// <summary>同 XiaoDuYongPin</summary>
        Xiaoji = XiaoDuYongPin,
        /// <summary>同 XiaoDuYongPin</summary>
        消毒用品 = XiaoDuYongPin,
        /// <summary>同 XiaoDuYongPin</summary>
        消毒 = XiaoDuYongPin,
        /// <summary>同 QiTa</summary>
        Other = QiTa,
        /// <summary>同 QiTa</summary>
        其他 = QiTa,
        /// <summary>同 All</summary>
        ALL = All,
        /// <summary>同 All</summary>
        全部 = All,
        /// <summary>同 None</summary>
        无分类 = None,
        /// <summary>同 None</summary>
        Unknown = None,
        /// <summary>同 None</summary>
        UnKnow = None,
        /// <summary>药品（同 XiYao）</summary>
        Drug = XiYao,
        /// <summary>国药准字 H/J/S 的普通药品（同 XiYao）</summary>
        Normal = XiYao,
        /// <summary>普通药品（同 XiYao）</summary>
        GeneralMedicine = XiYao,
        /// <summary>药品制剂（同 XiYao）</summary>
        PharmaceuticalPreparations = XiYao,
        /// <summary>药品（同 XiYao）</summary>
        药品 = XiYao,
        /// <summary>处方药：西药下的分类，无单独类型（同 XiYao）</summary>
        处方药 = XiYao,
        /// <summary>非处方药：西药下的分类，无单独类型（同 XiYao）</summary>
        非处方药 = XiYao,
        /// <summary>精神类药品：西药下的分类，无单独类型（同 XiYao）</summary>
        精药 = XiYao,
        /// <summary>特殊用药：西药下的分类，无单独类型（同 XiYao）</summary>
        特殊用药 = XiYao,
        /// <summary>国药准字 Z 的中药（同 ZhongChengYao）</summary>
        TCM = ZhongChengYao,
        /// <summary>中成药（同 ZhongChengYao）</summary>
        TraditionalChineseMedicine = ZhongChengYao,
        /// <summary>中药，与西药同归 101 西药中成药目录（同 ZhongChengYao）</summary>
        中药 = ZhongChengYao,
        /// <summary>医保 3301 与药品同报 101 目录的一类（同 ZhongChengYao）</summary>
        院内制剂 = ZhongChengYao,
        /// <summary>中药饮片（同 ZhongYaoYinPian；POS 药量倍数行）</summary>
        Medical = ZhongYaoYinPian,
        /// <summary>中药饮片（同 ZhongYaoYinPian）</summary>
        Herbal = ZhongYaoYinPian,
        /// <summary>医保 3301 报中药饮片目录（YbListTypeZYYP）的一类（同 ZhongYaoYinPian）</summary>
        制剂 = ZhongYaoYinPian,
        /// <summary>中草药（同 ZhongCaoYao；POS 药量倍数行）</summary>
        Allergy = ZhongCaoYao,
        /// <summary>医用耗材（同 YiLiaoQiXie）</summary>
        Consumables = YiLiaoQiXie,
        /// <summary>医用耗材（同 YiLiaoQiXie）</summary>
        Consumable = YiLiaoQiXie,
        /// <summary>医疗器械，DrugType 为器械分类（同 YiLiaoQiXie）</summary>
        DeviceRegular = YiLiaoQiXie,
        /// <summary>注册医疗器械（同 YiLiaoQiXie）</summary>
        RegisteredDevice = YiLiaoQiXie,
        /// <summary>医疗器械（同 YiLiaoQiXie）</summary>
        MedicalInstrument = YiLiaoQiXie,
        /// <summary>卫生材料（同 YiLiaoQiXie）</summary>
        卫生材料 = YiLiaoQiXie,
        /// <summary>医保 3301 报 301 医用耗材目录的一类（同 YiLiaoQiXie）</summary>
        成药 = YiLiaoQiXie,
        /// <summary>卫生消毒用品（同 XiaoDuYongPin）</summary>
        HealthDisinfectant = XiaoDuYongPin,
        /// <summary>医疗服务（同 YiLiaoFuWu；配色/编辑页路由中补齐第 11 类）</summary>
        Yinliao = YiLiaoFuWu,
        /// <summary>诊疗项目（同 YiLiaoFuWu）</summary>
        诊疗项目 = YiLiaoFuWu,
        /// <summary>不限类别（同 None）</summary>
        不处理 = None,

        // 以下只在页面配色 / 分类标签里出现，本系统商品没有这些类型（独立取值，不与已有类型同值）
        /// <summary>辅料</summary>
        Adjuvant = 101,
        /// <summary>待退货</summary>
        PendingReturn = 102,
        /// <summary>手工制品</summary>
        Handcraft = 103,
        /// <summary>赠品</summary>
        Gift = 104,
        /// <summary>非处方药（追溯码页配色，与 Medicine 并列）</summary>
        OTC = 105,
        /// <summary>化学原料</summary>
        HuaXueYuanLiao = 106,
        /// <summary>批次/盘点页配色里的类型名</summary>
        HuaWei = 107,
        /// <summary>消耗品</summary>
        XiaoHaoPin = 108,
        /// <summary>批次/盘点页配色里的类型名</summary>
        JianCeShaoJi = 109,
        /// <summary>批次/盘点页配色里的类型名</summary>
        YongMingshenshanBaoCai = 110,
        /// <summary>检测试剂</summary>
        JianCeShiJi = 111,
        /// <summary>批次/盘点页配色里的类型名</summary>
        YongMingShenShanShiJi = 112,
        /// <summary>特殊</summary>
        TeShu = 113,
        /// <summary>疫苗</summary>
        Vaccine = 114,
        /// <summary>安全防护</summary>
        SafetyProtect = 115,
        /// <summary>体外诊断试剂</summary>
        InVitroDiagnosticReagent = 116,
        /// <summary>批次/盘点页配色里的类型名</summary>
        KangDao = 117,
        /// <summary>专业护理用品</summary>
        ProfessionalNursingSupplies = 118,
        /// <summary>假肢矫形</summary>
        ProstheticOrthopedic = 119,
        /// <summary>耗材用品</summary>
        ConsumableSupplies = 120
    }
}
