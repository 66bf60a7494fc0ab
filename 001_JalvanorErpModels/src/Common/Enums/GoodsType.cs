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
        UnKnow = None
    }
}
