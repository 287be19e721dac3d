/*
 * Offers the player a single invitation to one of the game's social pages, rotating through the
 * entries in propositionsIndex order. Show acts only on Android or iOS, after the "mini_tutor_6"
 * mission, with internet reachable, and with no cloud-restore dialog or special reward on screen.
 * After each shown message the next two eligible calls are skipped. FindProposition resumes after
 * the entry shown last and skips any whose hint is already set. Answering yes or no sets that hint
 * permanently, while the third button sets nothing, so the same entry can come back later.
 */
using UnityEngine;
using System;

public static class IgPropositionMessages {
    //-----------------------------------------------------------------------------------
    private struct Proposition {
        public Proposition(IgLocalizationTag title, IgLocalizationTag message, string link, IgPlayerProfile.TutorialHint hint, string image) {
            this.title = title;
            this.message = message;
            this.link = link;
            this.hint = hint;
            this.image = image;
        }

        public IgLocalizationTag title { get; private set; }
        public IgLocalizationTag message { get; private set; }
        public string link { get; private set; }
        public IgPlayerProfile.TutorialHint hint { get; private set; }
        public string image { get; private set; }
    }

    //-----------------------------------------------------------------------------------
    private static readonly Proposition[] propositions = new Proposition[] {
        new Proposition(IgLocTag.GUI_WELCOME_FB_TITLE, IgLocTag.GUI_WELCOME_FB_DESC, "fb:FACEBOOK_PAGE_ID", IgPlayerProfile.TutorialHint.SKIP_PROPOSITION_FB, "Logo_FB.png"), // Facebook
        new Proposition(IgLocTag.GUI_WELCOME_TWITTER_TITLE, IgLocTag.GUI_WELCOME_TWITTER_DESC, "https://twitter.com/ExampleGame", IgPlayerProfile.TutorialHint.SKIP_PROPOSITION_TWITTER, "Logo_Twitter.png"), // Twitter
        new Proposition(IgLocTag.GUI_WELCOME_YOUTUBE_TITLE, IgLocTag.GUI_WELCOME_YOUTUBE_DESC, "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID", IgPlayerProfile.TutorialHint.SKIP_PROPOSITION_YOUTUBE, "Logo_YouTube.png"), // YouTube
        new Proposition(IgLocTag.GUI_WELCOME_VK_TITLE, IgLocTag.GUI_WELCOME_VK_DESC, "http://vk.com/examplegame", IgPlayerProfile.TutorialHint.SKIP_PROPOSITION_VK, "Logo_VK.png"), // VK
        new Proposition(IgLocTag.GUI_WELCOME_GPLUS_TITLE, IgLocTag.GUI_WELCOME_GPLUS_DESC, "http://plus.google.com/communities/EXAMPLE_COMMUNITY_ID", IgPlayerProfile.TutorialHint.SKIP_PROPOSITION_GPLUS, "Logo_GPlus.png"), // Google+
        new Proposition(IgLocTag.GUI_WELCOME_THUMBLR_TITLE, IgLocTag.GUI_WELCOME_THUMBLR_DESC, "http://examplegame.tumblr.example", IgPlayerProfile.TutorialHint.SKIP_PROPOSITION_THUMBLR, "Logo_Thumblr.png"), // Tumblr
    };

    //-----------------------------------------------------------------------------------
    private static readonly int[] propositionsIndex = new int[] {
        4/*Google+*/,
        0/*Facebook*/,
        1/*Twitter*/,
        2/*YouTube*/,
        3/*VK*/,
        5/*Tumblr*/,
    };

    //---------------------------------------------------------------------------
    public static void Show(MonoBehaviour obj) {
        // Only mobile players get these prompts.
        RuntimePlatform platform = Application.platform;
        if (platform != RuntimePlatform.Android && platform != RuntimePlatform.IPhonePlayer) {
            return;
        }

        if (!IgSingletonClassic<IgPlayerProfile>.i.IsMissionComplete("mini_tutor_6")) {
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            return;
        }

        // Avoids stacking this dialog over a cloud restore or a reward screen.
        if ((IgSingletonMonoBehaviour<IgCloudRestoreDialog>.isInstantiated && IgSingletonMonoBehaviour<IgCloudRestoreDialog>.i.IsActivated) || IgSpecialReward.isShow) {
            return;
        }

        {
            // Пропускаем сообщения
            if (IgSingletonClassic<IgPlayerProfile>.i.showPropositionCount > 0) {
                // Each eligible call spends one skip, so after a shown message the next two calls
                // do nothing.
                IgSingletonClassic<IgPlayerProfile>.i.showPropositionCount--;
                return;
            }

            // Reset before searching, so a call that finds nothing also starts a new skip cycle.
            IgSingletonClassic<IgPlayerProfile>.i.showPropositionCount = 2;
        }

        int propositionId = FindProposition();

        if (propositionId < 0) {
            return;
        }

        Proposition proposition = propositions[propositionId];


        string title = IgSingletonClassic<IgLocalization>.i.GetString(proposition.title);
        string message = IgSingletonClassic<IgLocalization>.i.GetString(proposition.message);

        // Yes opens the link and No only dismisses, but both set the hint so the entry is never
        // offered again. The wait button has no action and leaves the entry in rotation.
        IgUtils.SystemMessageButtons3(title, message, proposition.image, obj,
            IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_YES), (System.Action)(() => { OpenLink(proposition.link); IgSingletonClassic<IgPlayerProfile>.i.SetHint(proposition.hint); }),
            IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_NO), (System.Action)(() => { IgSingletonClassic<IgPlayerProfile>.i.SetHint(proposition.hint); }),
            IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_WAIT), null);
    }
    
    //---------------------------------------------------------------------------
    private static void OpenLink(string link) {
        // Links with the "fb:" prefix open through IgUtils.FacebookApplicationLink with the rest
        // of the string. All others open as ordinary URLs.
        if (link.StartsWith("fb:")) {
            IgUtils.FacebookApplicationLink(link.Substring("fb:".Length));
        } else {
            IgSingletonMonoBehaviourAuto<IgApp>.i.OpenURL(link);
        }
    }
    
    //---------------------------------------------------------------------------
    private static int FindProposition() {
        // An empty order list means there is never anything to show.
        if (propositionsIndex.Length == 0) {
            return -1;
        }

        // Starts one past the entry shown last. A stored value outside the range restarts at the
        // first position, so after the last position the search wraps to the front.
        int num = IgSingletonClassic<IgPlayerProfile>.i.lastPropositionMessage + 1;
        if (num < 0 || num >= propositionsIndex.Length) {
            num = 0;
        }

        // Visits every position at most once, wrapping around the end. It returns -1 only when
        // every listed entry is already dismissed or out of range.
        for (int i = 0; i < propositionsIndex.Length; i++) {
            int propositionId = propositionsIndex[num];
            // The position, not the proposition id, is saved, so the next search continues from
            // here in display order.
            if (propositionId < propositions.Length && !IgSingletonClassic<IgPlayerProfile>.i.GetHint(propositions[propositionId].hint)) {
                IgSingletonClassic<IgPlayerProfile>.i.lastPropositionMessage = num;

                return propositionId;
            }
            
            num++;
            if (num >= propositionsIndex.Length) {
                num = 0;
            }
        }

        return -1;
    }
}
