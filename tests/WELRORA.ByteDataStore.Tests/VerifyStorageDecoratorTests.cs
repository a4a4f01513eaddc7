/*
 * Checks that data written through a verifying store wrapped around a base store lands on a
 * 64-byte chip at offset 16.
 */
using System.Linq;
using WELRORA.ByteDataStore;
using Xunit;

public class VerifyStorageDecoratorTests
{
    [Fact]
    public void DataStoredAtAnOffsetIsVerifiedAtThatOffset()
    {
        var chip = new BaseStoreTests.Chip(64);
        byte[] data = { 1, 2, 3, 4 };

        new VerifyStorageDecorator(new BaseStore("test", chip)).Store(data, 16);

        Assert.Equal(data, chip.Bytes.Skip(16).Take(4));
    }
}
