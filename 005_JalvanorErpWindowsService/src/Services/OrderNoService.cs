/*
 * Asks BaseDal for the next order number for the current tenant, order type and POS terminal, and
 * can create an order header pre-filled with a new Guid, that number and the local time.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Windows.Service.Services;

public class OrderNoService
{
    private readonly BaseDal BaseDal;
    private readonly ICurrentUser CurrentUser;
    private readonly IPosTerminalContext PosTerminal;

    public OrderNoService(BaseDal baseDal, ICurrentUser currentUser, IPosTerminalContext posTerminal)
    {
        BaseDal = baseDal;
        CurrentUser = currentUser;
        PosTerminal = posTerminal;
    }

    /// <summary>
    /// A missing terminal context or a null PosId is sent as an empty string.
    /// </summary>
    public Task<string> NextOrderNoAsync(OrderType orderType)
    {
        var param = new CreateOrdernoParam()
        {
            TenantId = CurrentUser.TenantId,
            OrderType = orderType,
            PosId = PosTerminal?.PosId ?? string.Empty,
        };
        return Task.Run(() => BaseDal.CreateOrderNo(param));
    }

    /// <summary>
    /// Only Id, OrderNo and OrderTime are set; no tenant id is assigned here.
    /// </summary>
    public async Task<T> NewOrderAsync<T>(OrderType orderType) where T : class, IOrderMainEntity, new()
    {
        var entity = new T();
        entity.Id = Guid.NewGuid();
        entity.OrderNo = await NextOrderNoAsync(orderType);
        entity.OrderTime = DateTime.Now;
        return entity;
    }
}
