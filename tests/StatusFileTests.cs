/*
 * Checks that a status file holding two recorded errors is written as JSON that carries the
 * artifact id, a false success flag and the errors in the order they were added. Each test
 * instance works under its own random temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using SetupBootstrapper.Includes;
using Xunit;

namespace SetupBootstrapper.Tests
{
    public class StatusFileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws when the folder is missing, and this class never creates dir
            // itself.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StatusFileWithTwoErrorsParsesAsJson()
        {
            string file = Path.Combine(dir, "status", "status.json");
            StatusFile status = new StatusFile(file, "artifact-1");
            Assert.True(status.Create());
            // The quotes and the CRLF in this message must survive escaping; the assertion on
            // errors[0] checks that they round-trip unchanged.
            status.AddError("A.msi", "1603", "fatal \"error\"\r\nduring install");
            status.AddError("B.msi", "1618", "another install is running");
            status.WriteStatusFile();

            var json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(file));
            Assert.Equal("artifact-1", json["artifactId"]);
            Assert.Equal(false, json["success"]);
            var errors = ((object[])json["errors"]).Cast<Dictionary<string, object>>().ToList();
            Assert.Equal(new[] { "A.msi", "B.msi" }, errors.Select(e => (string)e["package"]));
            Assert.Equal("fatal \"error\"\r\nduring install", errors[0]["message"]);
        }
    }
}
