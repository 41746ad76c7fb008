/*
 * Runs a multi-select mode on the torrent list and applies resume, pause or delete to the marked
 * torrents in bulk. The mode is a shared flag on App.Client.SessionInfoCompact.
 * ReverseSelectionModeVisibility flips that flag and swaps the selection app-bar buttons with
 * GlobalButtons. Each bulk action copies the selected torrents into a list, acts on them, and then
 * flips the mode back. Nothing happens when App.Client is null or no torrent is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Transmission.Manager.Models;
using Transmission.Manager.ViewModel;
using Strings = Transmission.Manager.Resources.Strings.Resources;
namespace Transmission.Manager.Views;

public partial class TorrentsPage : ContentPage
{
    /// <summary>
    /// Every visibility is set from the flag after it flips, so the bar always matches the mode;
    /// for example, false becomes true, which shows the four selection buttons and hides
    /// GlobalButtons.
    /// </summary>
    private void ReverseSelectionModeVisibility()
    {
        if (App.Client != null)
        {
            App.Client.SessionInfoCompact.SelectionModeEnabled = !App.Client.SessionInfoCompact.SelectionModeEnabled;
            MarkAllAppBarButton.IsVisible = App.Client.SessionInfoCompact.SelectionModeEnabled;
            PauseAppBarButton.IsVisible = App.Client.SessionInfoCompact.SelectionModeEnabled;
            ResumeAppBarButton.IsVisible = App.Client.SessionInfoCompact.SelectionModeEnabled;
            DeleteAppBarButton.IsVisible = App.Client.SessionInfoCompact.SelectionModeEnabled;
            GlobalButtons.IsVisible = !App.Client.SessionInfoCompact.SelectionModeEnabled;
        }
    }

    private void SelectionModeButton_Clicked(object sender, EventArgs e)
    {
        ReverseSelectionModeVisibility();
    }

    private void MarkAllAppBarButton_Clicked(object sender, EventArgs e)
    {
        // Marks every torrent. ToList snapshots the collection before the flags change.
        App.Client?.Torrents.ToList().ForEach(t => t.IsSelected = true);
    }

    private async void ResumeAppBarButton_Clicked(object sender, EventArgs e)
    {
        // The selection is copied into a list first because the loop below clears IsSelected, and
        // a lazy query over the live collection would then see fewer torrents.
        var torrents = App.Client?.Torrents.Where(t => t.IsSelected).ToList();
        
        if (torrents != null && torrents.Count > 0)
        {
            List<object> ids = new();
            foreach (var torrent in torrents)
            {
                ids.Add(torrent.Id);
                // Clearing the mark here means the torrent is no longer selected if selection mode
                // is entered again.
                torrent.IsSelected = false;
                if (App.Client != null)
                {
                    var index = App.Client.Torrents.IndexOf(torrent);
                    // The queued-to-download status is shown before the server call completes, so the list
                    // updates at once even if StartTorrent later fails.
                    App.Client.Torrents[index].Status = (int)TorrentStatus.QueuedToDownload;
                }

            }
            if (App.Client != null)
            {
                // All the ids go to the server in a single StartTorrent call; the mode flips back
                // only after that call has been awaited.
                await App.Client.StartTorrent(ids.ToArray());

                ReverseSelectionModeVisibility();
            }
        }
    }

    private async void PauseAppBarButton_Clicked(object sender, EventArgs e)
    {
        var torrents = App.Client?.Torrents.Where(t => t.IsSelected).ToList();
        
        if (torrents != null && torrents.Count > 0 && App.Client != null)
        {
            List<object> ids = new();
            foreach (var torrent in torrents)
            {
                ids.Add(torrent.Id);
                torrent.IsSelected = false;
                var index = App.Client.Torrents.IndexOf(torrent);
                // As with resume, the stopped status is shown locally before StopTorrent is
                // awaited.
                App.Client.Torrents[index].Status = (int)TorrentStatus.Stopped;
            }
            
            await App.Client.StopTorrent(ids.ToArray());

            ReverseSelectionModeVisibility();
        }
    }

    private async void DeleteAppBarButton_Clicked(object sender, EventArgs e)
    {
         var torrents = App.Client?.Torrents.Where(t => t.IsSelected).ToList();

         if (torrents != null && torrents.Count > 0)
         {
             // The prompt embeds the count; with 3 torrents selected it reads
             // WouldYouLikeToDelete, then 3, then the torrent_s_ text and a question mark.
             var delete = await DisplayAlert(
                    Strings.Confirmation,
                    Strings.WouldYouLikeToDelete + torrents.Count + Strings.torrent_s_ + "?\n",
                    Strings.Yes,
                    Strings.No);
             
            if (delete)
            {
                foreach (var torrent in torrents)
                {
                    var ids = new[] { torrent.Id };
                    if (App.Client != null)
                    {
                        // Each torrent gets its own TorrentRemove call. It leaves the local list
                        // only when that call returns true, so a torrent whose call returns false
                        // stays shown.
                        if (await App.Client.TorrentRemove(ids, true))
                        {
                            // The entry is looked up by Id, not by reference, before it is
                            // removed.
                            var removeTorrent = App.Client.Torrents.FirstOrDefault(t => t.Id == torrent.Id);
                    
                            if (removeTorrent != null)
                                App.Client.Torrents.Remove(removeTorrent);
                        }
                    }
                }
                
                // This runs whatever the single removals returned. If the user answers No, the
                // mode stays on and the marks are kept.
                ReverseSelectionModeVisibility();
            }
        }
    }
}
