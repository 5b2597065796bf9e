/*
 * Tests MarkedIds: Recalc stores each new id list under StoreKey, where a later MarkedIds with
 * that key reads it as PrevPKs, and keeps the id:index marks whose rows remain.
 */
namespace Briraria.Delo.Srch.Tests.Srch;

public class MarkedIdsTests
{
    /// <summary>
    /// Stores the ids as the prior list under a fresh key; with nothing marked, Recalc gives 0.
    /// </summary>
    private static MarkedIds Shown(params long[] ids)
    {
        var first = new MarkedIds { StoreKey = Guid.NewGuid().ToString() };
        Assert.Equal(0, first.Recalc(ids));
        return first;
    }

    [Fact]
    public void KeepsMarkedRowsStillThereAndPointsAtTheLastOne()
    {
        var key = Shown(1, 2, 3, 4).StoreKey;
        var marked = new MarkedIds { StoreKey = key, MarkedValues = "2:1;4:3;3:2" };

        // Id 2 is absent from 3,1,4, so its entry drops; the result 2 is where id 4 now stands.
        Assert.Equal(2, marked.Recalc(new long[] { 3, 1, 4 }));
        Assert.Equal("3:2;4:3", marked.MarkedValues);
        Assert.Equal(new long[] { 3, 1, 4 }, new MarkedIds { StoreKey = key }.PrevPKs);
    }

    [Fact]
    public void WhenTheMarkedRowIsGoneTheNextRowStillThereBecomesCurrent()
    {
        var next = new MarkedIds { StoreKey = Shown(1, 2, 3, 4).StoreKey, MarkedValues = "2:1" };
        // Id 2 is gone; 3, which followed it in the prior list, sits at index 1.
        Assert.Equal(1, next.Recalc(new long[] { 1, 3, 4 }));
        Assert.Equal("", next.MarkedValues);

        var previous = new MarkedIds { StoreKey = Shown(1, 2, 3).StoreKey, MarkedValues = "3:2" };
        Assert.Equal(1, previous.Recalc(new long[] { 2, 1, 5 }));

        var unknown = new MarkedIds { StoreKey = Shown(1, 2).StoreKey, MarkedValues = "9:0" };
        Assert.Equal(0, unknown.Recalc(new long[] { 2, 1 }));
    }
}
