namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 请求参数（必填）
    /// </summary>
    public class DtoParamRx
    {
        ///<summary>
        ///1.1	是	String(32)	系统分配的APPID；例如：APIAdmin
        ///</summary>
        public string appId { get; set; }

        ///<summary>
        ///1.1	是	String(32)	接口版本号； 例如：1.0
        ///</summary>
        public string version { get; set; }

        ///<summary>
        ///1.1	是	String(32)	客户端请求时间戳
        ///</summary>
        public string timestamp { get; set; }

        ///<summary>
        ///1.1	是	String(32)	接口加密方式
        ///</summary>
        public string encType { get; set; }

        ///<summary>
        ///1.1	是	String	请求数据对象JSON格式、经过接口加密方式加密后的密文
        ///</summary>
        public string encData { get; set; }

        ///<summary>
        ///1.1	是	String(32)	签名算法；RSA、HMACSHA256
        ///</summary>
        public string signType { get; set; }

        ///<summary>
        ///1.1	是	String	RSA非对称加密（HTTPS协议）；encData、accessToken、timestamp、signType按照ASCII码从小到大排序进行拼接生成的；
        ///HMACSHA256（HTTP协议）；encData、accessToken、timestamp、signType按照ASCII码从小到大排序进行拼接生成的；
        ///</summary>
        public string signData { get; set; }

        /// <summary>
        /// Explicit parameterless constructor, so deserializers and new() constraints can create
        /// the request. signData must be built by concatenating encData, accessToken, timestamp and
        /// signType in ASCII order of their names. accessToken is not a property of this class, so
        /// it has to be supplied from outside the request. The response signature uses a different
        /// field set, so request and response signing cannot share one field list.
        /// </summary>
        public DtoParamRx() { }
    }

    ///<summary>
    ///通用返回结果 
    ///</summary>
    public class DtoResultRx
    {
        ///<summary>
        ///1.1	是	Integer	响应值请参见返回响应状态码
        ///</summary>
        public int code { get; set; }

        ///<summary>
        ///1.1	是	String(32)	系统分配的APPID；例如：APIAdmin
        ///</summary>
        public string appId { get; set; }
        // 客户端请求时间戳
        public string timestamp { get; set; }
        ///<summary>
        ///1.1	是	String(32)	接口加密方式
        ///</summary>
        public string encType { get; set; }

        ///<summary>
        ///1.1	是	String(32)	签名算法；HMACSHA256
        ///</summary>
        public string signType { get; set; }
        ///<summary>
        ///1.1	是	String	verion、encType、encData按照ASCII码从小到大排序进行拼接生成的，RSA非对称加密；verion、encType、encData、accessToken按照ASCII码从小到大排序进行拼接生成的,HMACSHA256
        ///</summary>
        public string signData { get; set; }

        ///<summary>
        ///1.1	是	String	相应数据对象JSON格式、经过接口加密方式加密后的密文
        ///</summary>
        public string encData { get; set; }

        ///<summary>
        ///1.1	是	String	错误描述
        ///</summary>
        public string message { get; set; }

        ///<summary>
        ///1.1	是	Boolean	true成功（1103错误表示机构无权限）
        ///</summary>
        public bool success { get; set; }

        // 返回类型
        public string type { get; set; }

        ///<summary>
        /// 返回数据    无用
        ///</summary>
        public object data { get; set; }
    }

    ///<summary>
    ///通用返回结果 
    ///</summary>
    public class DtoResultRx<T>
        where T : class, new()
    {
        ///<summary>
        ///1.1	是	Integer	响应值请参见返回响应状态码
        ///</summary>
        public int code { get; set; }

        ///<summary>
        ///1.1	是	String(32)	系统分配的APPID；例如：APIAdmin
        ///</summary>
        public string appId { get; set; }
        // 客户端请求时间戳
        public string timestamp { get; set; }
        ///<summary>
        ///1.1	是	String(32)	接口加密方式
        ///</summary>
        public string encType { get; set; }

        ///<summary>
        ///1.1	是	String(32)	签名算法；HMACSHA256
        ///</summary>
        public string signType { get; set; }
        ///<summary>
        ///1.1	是	String	verion、encType、encData按照ASCII码从小到大排序进行拼接生成的，RSA非对称加密；verion、encType、encData、accessToken按照ASCII码从小到大排序进行拼接生成的,HMACSHA256
        ///</summary>
        public string signData { get; set; }

        ///<summary>
        ///1.1	是	String	相应数据对象JSON格式、经过接口加密方式加密后的密文
        ///</summary>
        public string encData { get; set; }

        ///<summary>
        ///1.1	是	String	错误描述(1103错误表示机构无权限)
        ///</summary>
        public string message { get; set; }

        ///<summary>
        ///1.1	是	Boolean	true成功
        ///</summary>
        public bool success { get; set; }

        // 返回类型
        public string type { get; set; }

        ///<summary>
        /// 返回数据
        ///</summary>
        public T data { get; set; }
    }
}
