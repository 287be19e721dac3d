/*
 * Stores social posts that failed and replays them one at a time, oldest first, through an
 * IgSocial implementation. Add schedules the first attempt 60 seconds after the queue goes from
 * empty to non-empty. Process is polled by the owner's Update and sends the head message once that
 * time has passed and no send is pending. A failed attempt is retried 60 seconds later. A success
 * removes the message and delays the next one by 300 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class IgSocialMessagesQueue {
    //-----------------------------------------------------------------------------------
    private const float timeNextTry = 60.0f;
    /// <summary>
    /// Seconds between two successful sends, so a backlog is released slowly.
    /// </summary>
    private const float timeNextMessage = 300.0f;

    //-----------------------------------------------------------------------------------
    public class UnpostedMessage {
        public bool linkToSite;
        public string userText;
        public string mainText;
        public byte[] picture;
        public string link;
    }

    //-----------------------------------------------------------------------------------
    private bool inProcess;
    private float timeToTry = -1.0f;
    private readonly List<UnpostedMessage> messagesToPost = new List<UnpostedMessage>();

    //---------------------------------------------------------------------------
    public void Add(bool linkToSite, string userText, string mainText, byte[] picture, string link) {
        // Only an empty queue resets the timer, so appending more messages does not postpone a
        // retry already due. A first failure at 100 seconds schedules the attempt at 160.
        if (messagesToPost.Count == 0) {
            timeToTry = Time.realtimeSinceStartup + timeNextTry;
        }
        messagesToPost.Add(new UnpostedMessage {
            linkToSite = linkToSite,
            userText = userText,
            mainText = mainText,
            picture = picture,
            link = link,
        });
    }

    //---------------------------------------------------------------------------
    public void Clear() {
        messagesToPost.Clear();
    }

    //---------------------------------------------------------------------------
    public void Process(IgSocial social) {
        // The callback turns this off again. In the shown IgSocial implementation every path of
        // PostText and PostPicture ends in it.
        if (inProcess) {
            return;
        }

        if (messagesToPost.Count == 0) {
            return;
        }

        if (Time.realtimeSinceStartup < timeToTry) {
            return;
        }

        inProcess = true;
        // Always the oldest message, so a failed head message blocks the rest until it succeeds.
        UnpostedMessage post = messagesToPost[0];
        if (post.picture != null) {
            // Passing tryLater false keeps a failed replay from being queued a second time. The
            // lambda captures the message so the result is matched to it.
            social.PostPicture(post.linkToSite, post.picture, post.userText, post.mainText, false, result => OnSendResult(result, post));
        } else {
            social.PostText(post.linkToSite, post.userText, post.mainText, post.link, false, result => OnSendResult(result, post));
        }
    }

    //---------------------------------------------------------------------------
    private void OnSendResult(bool result, UnpostedMessage post) {
        inProcess = false;

        if (!result) {
            timeToTry = Time.realtimeSinceStartup + timeNextTry;
            return;
        }

        // Removed by reference, so nothing happens if Clear emptied the list while the send was
        // pending.
        messagesToPost.Remove(post);
        timeToTry = Time.realtimeSinceStartup + timeNextMessage;
    }
}
