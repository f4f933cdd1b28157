using System.Threading;
using Xunit;

namespace LayerView.Tests
{
    public class HostNameTests
    {
        public HostNameTests() { TestSupport.Start(); }

        [Fact]
        public void AnAddressIsLookedUpOnceInTheBackground()
        {
            RDNSResolver resolver = new RDNSResolver();
            int events = 0;
            string reported = null;
            ManualResetEvent done = new ManualResetEvent(false);
            resolver.AddressResolved += (s, e) => { Interlocked.Increment(ref events); reported = e.name; done.Set(); };

            Assert.Null(resolver.GetHostName("127.0.0.1"));
            for (int i = 0; i < 20; i++)
                resolver.GetHostName("127.0.0.1");
            Assert.True(done.WaitOne(10000));
            Thread.Sleep(500);

            Assert.Equal(1, events);
            Assert.False(string.IsNullOrEmpty(reported) || reported == "-");
            Assert.Equal(reported, resolver.GetHostName("127.0.0.1"));
        }

        [Fact]
        public void AFailedLookupIsCachedAsUnresolved()
        {
            RDNSResolver resolver = new RDNSResolver();
            RDNSEventArgs args = null;
            ManualResetEvent done = new ManualResetEvent(false);
            resolver.AddressResolved += (s, e) => { args = e; done.Set(); };

            Assert.Null(resolver.GetHostName("not-an-address"));
            Assert.True(done.WaitOne(10000));
            Assert.Equal("not-an-address", args.ip);
            Assert.Equal("-", args.name);
            Assert.Equal("-", resolver.GetHostName("not-an-address"));
        }
    }
}
