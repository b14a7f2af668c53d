using System;
using AlnoZa.AppFx;
using Microsoft.Win32;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	public class SettingsProviderTests : IDisposable
	{
		private readonly string keyPath = @"Software\FreeYouTubeDownload.Tests." + Guid.NewGuid().ToString("N");

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
		}

		private PropsProvider NewProvider()
		{
			return new PropsProvider(new RegistryPropsReader(keyPath));
		}

		[Fact]
		public void TypedGettersGiveTheirDefaultsForMissingOrUnreadableValues()
		{
			PropsProvider provider = NewProvider();
			provider.Set("Folder", "not a number");

			Assert.False(provider.GetBool("Missing"));
			Assert.Equal(0, provider.GetInt("Missing"));
			Assert.Equal(string.Empty, provider.GetString("Missing"));
			Assert.True(provider.Get("Missing", true));
			Assert.Equal(7, provider.Get<int>("Folder", 7));
		}

		[Fact]
		public void KeysAreComparedWithoutCase()
		{
			PropsProvider provider = NewProvider();
			provider.Set("AddArtWork", true);
			provider.Set("addartwork", false);

			Assert.True(provider.ContainsKey("ADDARTWORK"));
			Assert.False(provider.GetBool("AddArtwork"));
		}

		[Fact]
		public void DefaultsDoNotReplaceValues()
		{
			PropsProvider provider = NewProvider();
			provider.Set("SaveHistory", false);
			provider.AddStorableValue("savehistory", true);
			provider.AddStorableValue("AutoDownload", true);

			Assert.False(provider.GetBool("SaveHistory"));
			Assert.True(provider.GetBool("AutoDownload"));
		}

		[Fact]
		public void SavedValuesSurviveInANewProviderOverTheSameKey()
		{
			PropsProvider provider = NewProvider();
			provider.Set("AutoPasteUrl", true);
			provider.Set("AddArtWork", true);
			provider.Set("DefaultFormatIndex", 3);
			provider.Set("OutputFolder", @"C:\Videos");
			provider.Save();
			provider.Set("addartwork", false);
			provider.Save();

			PropsProvider again = NewProvider();
			Assert.True(again.GetBool("autopasteurl"));
			Assert.False(again.GetBool("AddArtwork"));
			Assert.Equal(3, again.GetInt("DefaultFormatIndex"));
			Assert.Equal(@"C:\Videos", again.GetString("OutputFolder"));
		}
	}
}
