using System;
using Ops;
using Xunit;

namespace Tests
{
    public class SingleClientTests
    {
        [Fact]
        public void SecondClientOfTheSameNameFindsTheFirst()
        {
            string name = "ActivationClientTest" + Guid.NewGuid().ToString("N");
            SingleClient first = new SingleClient(name);
            SingleClient second = new SingleClient(name);

            Assert.False(first.existingClient);
            Assert.True(second.existingClient);
            first.releaseMutex();
        }
    }
}
