/*
 * Saves a LoggingConfiguration to a temp file, loads it back and compares the two as JSON. A
 * second test checks that a misspelled property makes Load throw, and that Save to a folder that
 * does not exist returns false.
 */
using System.IO;
using Newtonsoft.Json;
using RenlaVan.Utilities.Configuration;
using RenlaVan.Utilities.Logging;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void ASavedConfigurationLoadsBackEqual()
		{
			var fileName = Path.GetTempFileName();
			var saved = new LoggingConfiguration { LogFolder = "/var/log/renlavan", MaximumLogFileSizeInBytes = 1234, MaximumNumberOfLogFiles = 5 };

			Assert.True(saved.Save(fileName));
			var loaded = ConfigurationJsonSerializer.Load<LoggingConfiguration>(fileName);

			// Comparing the JSON checks every serialized property at once.
			Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(loaded));
			File.Delete(fileName);
		}

		[Fact]
		public void AnUnknownPropertyThrowsAndAnUnwritableFileIsNotSaved()
		{
			var fileName = Path.GetTempFileName();
			// LoggingConfiguration has MaximumNumberOfLogFiles, not MaximumLogFiles, so Load meets
			// an unknown member.
			File.WriteAllText(fileName, "{ \"LogFolder\": \"x\", \"MaximumLogFiles\": 3 }");

			Assert.Throws<JsonSerializationException>(() => ConfigurationJsonSerializer.Load<LoggingConfiguration>(fileName));
			// Nothing exists at fileName + ".missing", so the file cannot be written.
			Assert.False(new LoggingConfiguration().Save(Path.Combine(fileName + ".missing", "configuration.json")));
			File.Delete(fileName);
		}
	}
}
