using System;
using Xunit;

namespace HRMSEmailService.Tests
{
    public class ServiceRulesTests
    {
        [Fact]
        public void ConfigIsRead()
        {
            Assert.Equal("SQLSERVER", HRMSEmailService.DBName());
        }
    }
}
