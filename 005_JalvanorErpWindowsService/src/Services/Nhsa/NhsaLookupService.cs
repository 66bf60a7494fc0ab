using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Services.Nhsa;

/// <summary>
/// 国家医保服务平台公共目录查询（药品 / 医用耗材），供选品抽屉按批准文号、通用名、厂家查医保代码。
/// 平台地址取环境变量 QWX_NHSA_URL；未配置时查询报错，由抽屉提示。
/// </summary>
public class NhsaLookupService
{
    private const string BaseUrlEnvName = "QWX_NHSA_URL";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    private readonly IHttpClientFactory HttpClientFactory;

    public NhsaLookupService(IHttpClientFactory httpClientFactory)
    {
        HttpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// 分页查询医保目录。超时抛 TimeoutException（抽屉单独提示可重试），其余失败抛原异常。
    /// </summary>
    public async Task<MedicalInsuranceLookupListResult> SearchAsync(MedicalInsuranceLookupInput input)
    {
        var baseUrl = Environment.GetEnvironmentVariable(BaseUrlEnvName);
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            throw new InvalidOperationException("未配置医保目录查询地址（环境变量 " + BaseUrlEnvName + "）");
        }

        // 商品类型名按该值首个声明的名称发送（XiYao…YiLiaoQiXie）：别名共值，ToString() 取到哪个不定；不是类型名的原样发送
        if (Enum.TryParse<GoodsType>(input.GoodType, out var goodsType))
        {
            input.GoodType = typeof(GoodsType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => goodsType.Equals(f.GetValue(null)))?.Name ?? input.GoodType;
        }

        var client = HttpClientFactory.CreateClient();
        client.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
        client.Timeout = TimeSpan.FromSeconds(30);
        try
        {
            using var resp = await client.PostAsJsonAsync("catalogue/search", input);
            resp.EnsureSuccessStatusCode();
            return await resp.Content.ReadFromJsonAsync<MedicalInsuranceLookupListResult>(JsonOptions)
                   ?? new MedicalInsuranceLookupListResult { PageNo = input.PageNo, PageSize = input.PageSize };
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
        {
            throw new TimeoutException("医保目录查询超时", ex);
        }
    }
}
