using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using seltaRenInterface;
using seltaRenInterface.Data;
using Xunit;

namespace Tests
{
    public class DataControlTests
    {
        private readonly DataControl data;

        public DataControlTests()
        {
            TestEnvironment.Init();
            data = new DataControl();
        }

        [Fact]
        public void MetaDataRoundTrips()
        {
            data.SetMetaData("DataControlTests.key", "one");
            data.SetMetaData("DataControlTests.key", "two");
            string value;
            data.GetMetaData("DataControlTests.key", out value);
            Assert.Equal("two", value);
        }
    }
}
