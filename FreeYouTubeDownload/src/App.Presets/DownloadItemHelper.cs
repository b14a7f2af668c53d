/*
 * Helpers for download-list items, working on `DliItem` objects passed as `object` and their
 * `DliItemInfo` from `UserData`. For multi-items they compute weighted progress, an estimated
 * total size and a best-fit format per sub-item against a preset. They also map numeric error
 * codes to user-facing text, format byte sizes, open support links and ask yes/no questions. Most
 * item methods call `TryGetItemInfo` first and quietly do nothing, or return -1, when no info is
 * attached.
 */
using AlnoZa.DialogForms;
namespace App.Presets
{
internal class DownloadItemHelper
{
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static float GetWeightedProgress(object item, bool withConversion)
{
AlnoZa.Utils.DliItemInfo info;
if(!((AlnoZa.Utils.DliItem)item).IsMultiItem)
{
return -1f;
}
if(!IsItemActive(item))
{
return -1f;
}
if(!TryGetItemInfo(item,out info))
{
return -1f;
}
if(info.CheckedSubItems == null)
{
return -1f;
}
float progress=0f;
double weight=0.0;
foreach(AlnoZa.Utils.DliItem subItem in info.CheckedSubItems)
{
// A sub-item at zero progress adds nothing, even when it is completed.
if(subItem.Progress <= 0f)
{
continue;
}
try
{
weight=System.TimeSpan.Parse(subItem.Duration).TotalSeconds;
weight /= info.SelectedVideosDuration;
}
catch(System.Exception)
{
continue;
}
float itemProgress;
if(subItem.State == AlnoZa.Utils.DliItem.ItemState.Completed)
{
itemProgress=100f;
}
else if(withConversion)
{
itemProgress=50f * ((subItem.State == AlnoZa.Utils.DliItem.ItemState.Converting?1:0) + subItem.Progress / 100f);
}
else
{
itemProgress=subItem.Progress;
}
progress += itemProgress * (float)weight;
}
return progress;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static string GetErrorMessage(ulong errorCode)
{
switch(errorCode)
{
case 111ul:
case 112ul:
case 113ul:
return string.Format(LocalizedText.StringTable.GetString(30390),FreeAllDownload.StringResources.CantDetectVideo,FreeAllDownload.StringResources.SendThisLinkToSupport);
case 119ul:
return FreeAllDownload.StringResources.URLNotSupported;
case 400ul:
case 401ul:
return FreeAllDownload.StringResources.CheckProxySettings;
case 1101ul:
return FreeAllDownload.StringResources.RTMPNotSupported;
case 5021ul:
return string.Format(LocalizedText.StringTable.GetString(30408),FreeAllDownload.StringResources.VideoRequiresVerification,FreeAllDownload.StringResources.SignInTouTubeAndPasteLinkAgain);
case 5024ul:
return string.Format(LocalizedText.StringTable.GetString(30426),FreeAllDownload.StringResources.TryProxyFromOtherCountries,FreeAllDownload.StringResources.ConfigureProxyServer);
case 5025ul:
return FreeAllDownload.StringResources.PleaseLoginToYouTube;
case 5027ul:
return FreeAllDownload.StringResources.VerificationCodeShallBeEnteredInTheBrowser;
default:
return null;
}
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static void SetErrorStatus(object item,ulong errorCode,object defaultStatus)
{
string status;
switch(errorCode)
{
case 120ul:
status=AlnoZa.Resources.CommonData.NotEnoughSpace;
break;
case 1101ul:
status=FreeAllDownload.StringResources.RTMPNotSupported;
break;
case 5022ul:
status=FreeAllDownload.StringResources.RequesetedVideoNotAvailable;
break;
case 5024ul:
status=FreeAllDownload.StringResources.VideoNotAvailableInCountry;
break;
case 5025ul:
status=FreeAllDownload.StringResources.YouTubeLoginIsRequired;
break;
case 5026ul:
status=FreeAllDownload.StringResources.VideoHasBeenRemovedByUser;
break;
case 5028ul:
status=FreeAllDownload.StringResources.VideoHasAgeRestrictions;
break;
default:
status=(string)defaultStatus;
break;
}
((AlnoZa.Utils.DliItem)item).Status=status;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static string FormatFileSize(ulong size,bool isApproximate)
{
double megabytes=System.Math.Round(size / 1.048576e+06,1);
double gigabytes=megabytes / 1024.0;
bool useGigabytes=gigabytes >= 1.0;
// The 0/1 argument is 0 only when the rounded megabyte value is whole, and it follows megabytes
// even when gigabytes are shown. The approximate marker is left out for a zero size.
string format=string.Format(LocalizedText.StringTable.GetString(30444),isApproximate && size > 0ul?LocalizedText.StringTable.GetString(30486):"",megabytes - (int)megabytes == 0.0?0:1);
return string.Format(format,useGigabytes?gigabytes:megabytes,useGigabytes?LocalizedText.StringTable.GetString(30502):LocalizedText.StringTable.GetString(30494));
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static void UpdateEstimatedSize(object item,bool skipWhenEmpty=false)
{
AlnoZa.Utils.DliItemInfo info;
if(!TryGetItemInfo(item,out info))
{
return;
}
if(!((AlnoZa.Utils.DliItem)item).IsMultiItem)
{
return;
}
if(info.SelectedVideosSize == 0ul && skipWhenEmpty)
{
return;
}
((AlnoZa.Utils.DliItem)item).EstimatedSize=FormatFileSize(info.SelectedVideosSize,!info.CheckedItemsReadyToDownload);
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static void OpenSupportPage(object text)
{
string url=string.Concat(AlnoZa.Utils.Programs.CompanyRootUrl,AlnoZa.Utils.Programs.ForumsUrlPart,LocalizedText.StringTable.GetString(30510));
System.Collections.Generic.List<string> words=SplitWords(text);
for(int i=0;i < words.Count;i++)
{
url=string.Concat(url,words[i]);
if(i < words.Count - 1)
{
url=string.Concat(url,LocalizedText.StringTable.GetString(30540));
}
}
OpenUrl(url);
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private static System.Collections.Generic.List<string> SplitWords(object text)
{
string separators=LocalizedText.StringTable.GetString(30546);
System.Collections.Generic.List<string> words=new System.Collections.Generic.List<string>((System.Collections.Generic.IEnumerable<string>)((string)text).Split(separators.ToCharArray(),System.StringSplitOptions.RemoveEmptyEntries));
return words;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static void OpenUrl(object url)
{
System.Diagnostics.ProcessStartInfo startInfo=new System.Diagnostics.ProcessStartInfo((string)url);
startInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Maximized;
try
{
System.Diagnostics.Process.Start(startInfo);
}
catch
{
}
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static bool AskYesNo(object owner,object message)
{
System.Windows.Forms.DialogResult result=MessageBoxEx.Show((System.Windows.Forms.IWin32Window)owner,(string)message,AlnoZa.Resources.CommonData.Information,System.Windows.Forms.MessageBoxButtons.YesNo,System.Windows.Forms.MessageBoxIcon.Question,System.Windows.Forms.MessageBoxDefaultButton.Button1);
if(result != System.Windows.Forms.DialogResult.Yes)
{
return false;
}
return true;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static bool TryGetItemInfo(object item,out AlnoZa.Utils.DliItemInfo info)
{
info=null;
if(item == null)
{
return false;
}
info=((AlnoZa.Utils.DliItem)item).UserData as AlnoZa.Utils.DliItemInfo;
return info != null;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static bool IsItemActive(object item)
{
AlnoZa.Utils.DliItem.ItemState state=((AlnoZa.Utils.DliItem)item).State;
return state == AlnoZa.Utils.DliItem.ItemState.Enqueued
|| state == AlnoZa.Utils.DliItem.ItemState.Downloading
|| state == AlnoZa.Utils.DliItem.ItemState.Converting
|| state == AlnoZa.Utils.DliItem.ItemState.Processing
|| state == AlnoZa.Utils.DliItem.ItemState.Paused;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static object CreateDownloadItem(params object[] values)
{
AlnoZa.Utils.DliItem item=null;
string url=values[0] as string;
string title=values[1] as string;
string duration=values[2] as string;
string status=values[3] as string;
int position=(int)values[4];
System.Drawing.Image image=values[5] as System.Drawing.Image;
System.Collections.Generic.List<string> formats=values[6] as System.Collections.Generic.List<string>;
try
{
item=new AlnoZa.Utils.DliItem(url);
item.Title=title;
item.Duration=duration;
item.Status=status;
item.SelectedFormat=formats.Count > 0?formats[0]:string.Empty;
item.Image=image;
}
catch
{
}
return item;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static void SelectBestFormat(System.Collections.Generic.IList<AlnoZa.Utils.Preset> presets,int presetIndex,object item)
{
AlnoZa.Utils.DliItemInfo info;
if(!TryGetItemInfo(item,out info))
{
return;
}
if(((AlnoZa.Utils.DliItem)item).IsMultiItem)
{
foreach(AlnoZa.Utils.DliItem subItem in info.SubItems)
{
SelectBestFormat(presets,presetIndex,subItem);
}
return;
}
if(presetIndex < 0 || presetIndex >= presets.Count)
{
if(info.ItemFiles != null && info.ItemFiles.Count > 0)
{
info.SelectedItemFileId=info.ItemFiles[0].Id;
((AlnoZa.Utils.DliItem)item).SelectedFormat=info.GetSelectedFormat().ToString();
}
return;
}
AlnoZa.Utils.Preset preset=presets[presetIndex];
if(info.ItemFiles == null || info.ItemFiles.Count == 0)
{
return;
}
// Starts from the first file. Among files of the preset's format, it keeps the largest one that
// fits inside the preset with strictly greater width and height. Example: at 1280×720, the files
// 1920×1080, 1280×720 and 640×360 yield 1280×720.
uint bestWidth=0u;
uint bestHeight=0u;
bool matchFound=false;
int heightDiff=(int)System.Math.Abs(info.ItemFiles[0].FrameHeight - preset.VideoHeight);
int widthDiff=(int)System.Math.Abs(info.ItemFiles[0].FrameWidth - preset.VideoWidth);
info.SelectedItemFileId=info.ItemFiles[0].Id;
foreach(AlnoZa.Utils.YoutubeRelatedTypes.VideoFileInfo file in info.ItemFiles)
{
if(file.VideoFormat == AlnoZa.Utils.YoutubeRelatedTypes.GetFormatByExt(preset.Extension))
{
if(file.FrameWidth <= preset.VideoWidth && file.FrameHeight <= preset.VideoHeight && file.FrameWidth > bestWidth && file.FrameHeight > bestHeight)
{
bestWidth=file.FrameWidth;
bestHeight=file.FrameHeight;
info.SelectedItemFileId=file.Id;
matchFound=true;
}
}
else if(!matchFound)
{
int fileHeightDiff=(int)System.Math.Abs(file.FrameHeight - preset.VideoHeight);
int fileWidthDiff=(int)System.Math.Abs(file.FrameWidth - preset.VideoWidth);
if(fileHeightDiff < heightDiff && fileWidthDiff < widthDiff)
{
heightDiff=fileHeightDiff;
widthDiff=fileWidthDiff;
info.SelectedItemFileId=file.Id;
}
}
}
((AlnoZa.Utils.DliItem)item).SelectedFormat=info.GetSelectedFormat().ToString();
((AlnoZa.Utils.DliItem)item).EstimatedSize=info.GetSelectedFormat().GetSizeStr();
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static bool TryFindItem(ulong id,System.Collections.Generic.List<AlnoZa.Utils.DliItem> itemsCollection,out AlnoZa.Utils.DliItem item)
{
item=null;
if(itemsCollection == null)
{
return false;
}
foreach(AlnoZa.Utils.DliItem candidate in itemsCollection)
{
if((candidate.UserData as AlnoZa.Utils.DliItemInfo).Id == id)
{
item=candidate;
return true;
}
}
return false;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static int CompareWithDefault(ComparableValue value)
{
if(value != default(ComparableValue))
{
return 0;
}
return 2;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
internal static bool HasKnownMarker(object text)
{
// A lowercased copy is tested for either of two table strings, so the check ignores the case of
// `text`.
string lowerText=((string)text).ToLower();
return lowerText.Contains(LocalizedText.StringTable.GetString(30578)) || lowerText.Contains(LocalizedText.StringTable.GetString(30606));
}
}
}
