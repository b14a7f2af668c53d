using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.GarreVik;
using AlnoZa.Utils;
using FreeAllDownload;
using Xunit;
using VideoFileInfo = AlnoZa.Utils.YoutubeRelatedTypes.VideoFileInfo;

namespace FreeYouTubeDownload.Tests
{
	public class DialogTests
	{
		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		private static void WhenShown(Form form, Action<Form> act)
		{
			form.Shown += (sender, e) => act(form);
		}

		[Fact]
		public void FormatsFormReportsTheChosenFile()
		{
			DliItemInfo info = new DliItemInfo();
			info.AddFileInfo(new VideoFileInfo(640, 360, 1, 1000, WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN));
			info.AddFileInfo(new VideoFileInfo(1280, 720, 2, 5000, WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN));
			info.SelectedItemFileId = 1;
			ulong reported = 0;
			using (FormatsForm form = new FormatsForm())
			{
				form.SelectedFormatChanged += (changed, fileId) => reported = fileId;
				WhenShown(form, f =>
				{
					Find<RadioButton>(f, "file2").Checked = true;
					Find<Button>(f, "okButton").PerformClick();
				});
				Assert.Equal(DialogResult.OK, form.ShowDialog(info, new Point(50, 50), true));
			}
			Assert.Equal(2ul, reported);
		}

		[Fact]
		public void TagsFormReturnsTheEditedTags()
		{
			IList<ConversionInfo> infos = new List<ConversionInfo>
			{
				new ConversionInfo(new TagsInfo("One", "Band", 1, "Album", "", "", "")),
				new ConversionInfo(new TagsInfo("Two", "Band", 2, "Album", "", "", ""))
			};
			TagsFormStateData state;
			bool accepted;
			using (TagsForm form = new TagsForm())
			{
				WhenShown(form, f =>
				{
					Find<ListBox>(f, "tracksList").SelectedIndex = 1;
					Find<TextBox>(f, "titleTextBox").Text = "Second song";
					Find<TextBox>(f, "artistTextBox").Text = "Singer";
					Find<CheckBox>(f, "autoNumberCheckBox").Checked = true;
					Find<Button>(f, "okButton").PerformClick();
				});
				accepted = form.ShowModal(null, infos, out state, null);
			}
			Assert.True(accepted);
			Assert.Equal("One", infos[0].Title);
			Assert.Equal("Second song", infos[1].Title);
			Assert.Equal("Singer", infos[1].Artist);
			Assert.Equal("Album", infos[1].Album);
			Assert.True(state.AutoNumberTracks);
		}

		[Fact]
		public void PresetEditorReturnsTheEditedPreset()
		{
			PresetCollection presets = new PresetCollection();
			presets.Presets.Add(new Preset { Name = "MP4", Category = "Original" });
			presets.Presets.Add(new Preset { Name = "MP3", Category = "MP3" });
			Preset preset = new Preset();
			Preset edited;
			bool accepted;
			using (AlnoZa.PresetEditor.PresetEditor editor = new AlnoZa.PresetEditor.PresetEditor())
			{
				editor.Presets = presets;
				PropsProvider props = new PropsProvider(new RegistryPropsReader(@"Software\FreeYouTubeDownload.Tests.None"));
				props.Set(editor.CapabilityPN, "mp3;mp4");
				WhenShown(editor, f =>
				{
					Find<TextBox>(f, "nameTextBox").Text = "MP3 320";
					Find<ComboBox>(f, "categoryCombo").SelectedIndex = 1;
					Find<ComboBox>(f, "extensionCombo").SelectedIndex = 0;
					Find<NumericUpDown>(f, "audioBitrateNumeric").Value = 320;
					Find<Button>(f, "okButton").PerformClick();
				});
				accepted = editor.ShowModal(null, props, preset, out edited);
			}
			Assert.True(accepted);
			Assert.Same(preset, edited);
			Assert.Contains(preset, presets.Presets);
			Assert.Equal("MP3 320", edited.Name);
			Assert.Equal("MP3", edited.Category);
			Assert.Equal("mp3", edited.Extension);
			Assert.Equal(320, edited.AudioBitrate);
		}
	}
}
