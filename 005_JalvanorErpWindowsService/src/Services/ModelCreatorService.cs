/*
 * Builds new entity instances stamped with the current user's tenant, and fills order headers with
 * a fresh Guid, an order number from BaseDal and the local time.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 临时权宜解决方案，用于创建临时模型，临时使用
/// </summary>
public class ModelCreatorService
{
    private readonly BaseDal BaseDalInstance;

    private readonly ICurrentUser CurrentUser;

    public ModelCreatorService(BaseDal baseDal, ICurrentUser currentUser)
    {
        BaseDalInstance = baseDal;
        CurrentUser = currentUser;
    }

    public T Create<T>() where T : class, new()
    {
        var model = new T();
        // Only types that implement ITenant get the tenant id; others are returned as constructed.
        if (model is ITenant tenantModel)
        {
            tenantModel.TenantId = CurrentUser.TenantId;
        }

        return model;
    }

    public async Task<T> CreateOrderMainAsync<T>(OrderType orderType) where T : class, IOrderMainEntity, new()
    {
        var model = Create<T>();
        model.Id = Guid.NewGuid();
        model.OrderNo = await CreateOrderNoAsync(orderType);
        model.OrderTime = DateTime.Now;
        return model;
    }

    public T CreateOrderDetail<T>(IOrderMainEntity main) where T : BaseEntity, ITradeGoodsBatchDetail, new()
    {
        var model = Create<T>();
        // With a null main, no Id or OrderNo is set, leaving only the tenant stamp from Create.
        if (main is not null)
        {
            model.Id = Guid.NewGuid();
            model.OrderNo = main.OrderNo;
        }

        return model;
    }

    public async Task<string> CreateOrderNoAsync(OrderType orderType)
    {
        var param = new CreateOrdernoParam()
        {
            TenantId = CurrentUser.TenantId,
            OrderType = orderType,
        };

        // The synchronous DAL call runs on a thread-pool thread; the parameter carries only the
        // tenant and the order type.
        return await Task.Run(() => BaseDalInstance.CreateOrderNo(param));
    }
}
