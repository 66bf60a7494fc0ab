/*
 * Creates members through MemberDal and checks balance changes. One test covers a recharge with
 * its balance record. The other covers a points-to-balance exchange that must refuse a cost above
 * the member's points.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.SalesSide;

[Collection("SalesSideDb")]
public class MemberDalTests(SalesSideDb db)
{
    [Fact]
    public void Member_IsCreated_Recharged_AndBalanceRecordRead()
    {
        var dal = new MemberDal(db.User);
        var code = dal.CreateMemberCode(new CreateMemberCodeParam { TenantId = db.TenantId });
        var member = dal.SaveMember(new CreateMemberParam { TenantId = db.TenantId, Member = new MemberDto { Id = Guid.NewGuid(), MemberCode = code, MemberName = "张三", Phone = "13800000000" } });

        // 200 recharged plus 20 gift gives a TotalAmt of 220. The balance rises by that total from
        // 0, and the record stores 0 before and 220 after.
        var ok = dal.CreateMemberBalanceRecord(new CreateMemberBalanceRecordParam
        {
            TenantId = db.TenantId,
            Model = new MemberBalanceRecordDto { MemberId = member.Id, RechargeAmt = 200, GiftAmt = 20, TotalAmt = 220, ChangeType = ChargeRecordType.Charging, PayType = PayType.Cash }
        });

        Assert.True(ok);
        Assert.Equal(220m, dal.GetMemberEntityById(member.Id).Balance);
        var record = Assert.Single(dal.GetRecentBalanceRecords(member.Id));
        Assert.Equal(0m, record.PreAmt);
        Assert.Equal(220m, record.AfterAmt);
    }

    [Fact]
    public void ExchangeIntegralToBalance_RefusesWhenPointsAreShort()
    {
        var dal = new MemberDal(db.User);
        var member = dal.SaveMember(new CreateMemberParam { TenantId = db.TenantId, Member = new MemberDto { Id = Guid.NewGuid(), MemberCode = dal.CreateMemberCode(new CreateMemberCodeParam { TenantId = db.TenantId }), MemberName = "李四", CurrIntegral = 50 } });

        // The member holds 50 points. A cost of 100 is refused with false, not an exception, and
        // leaves points and balance unchanged. A cost of 40 for 4 then leaves 10 points and a
        // balance of 4.
        Assert.False(dal.ExchangeIntegralToBalance(new ExchangeIntegralToBalanceParam { TenantId = db.TenantId, MemberId = member.Id, IntegralCost = 100, BalanceGain = 10 }));
        Assert.True(dal.ExchangeIntegralToBalance(new ExchangeIntegralToBalanceParam { TenantId = db.TenantId, MemberId = member.Id, IntegralCost = 40, BalanceGain = 4 }));
        var after = dal.GetMemberEntityById(member.Id);
        Assert.Equal(10m, after.CurrIntegral);
        Assert.Equal(4m, after.Balance);
    }
}
