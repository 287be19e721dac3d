/*
 * Shows the player's coin and gem balances and refreshes them whenever the player profile raises
 * onModify. OnEnable subscribes to that event, and OnDisable and OnDestroy remove the handler,
 * guarded by isInstantiated. Text is rewritten, and its animation played, only when a balance
 * differs from the last one shown. The button components are stripped when the panel is enabled.
 */
using System;
using QuataNor.UI;
using UI4;
using UnityEngine;
using UnityEngine.UI;

namespace QuataNor.UI
{
    public class IgCurrencyPanel : MonoBehaviour
    {
        public Action OnCoinsClick;
        public Action OnGemsClick;

        [SerializeField] private Text coins;
        [SerializeField] private Animation anim;

        [SerializeField] private Text gems;
        [SerializeField] private Animation animGems;

        [SerializeField] private ButtonExtension coinsButton;
        [SerializeField] private ButtonExtension gemsButton;

        /// <summary>
        /// Both start at -1, so the first UpdateValue writes the text unless the balance itself is
        /// -1.
        /// </summary>
        private int _coins = -1;
        private int _gems = -1;

        private void OnEnable()
        {
            IgSingletonClassic<IgPlayerProfile>.i.onModify += UpdateValue;
            // Animations left over from before the panel was disabled are stopped before the fresh
            // values can play them again.
            if(anim != null) anim.Stop();
            if(animGems != null) animGems.Stop();
            UpdateState();
            UpdateValue();
        }

        private void OnDisable()
        {
            if (IgSingletonClassic<IgPlayerProfile>.isInstantiated)
            {
                IgSingletonClassic<IgPlayerProfile>.i.onModify -= UpdateValue;
            }
        }
        
        private void OnDestroy()
        {
            if (IgSingletonClassic<IgPlayerProfile>.isInstantiated)
            {
                IgSingletonClassic<IgPlayerProfile>.i.onModify -= UpdateValue;
            }
        }

        private void UpdateValue()
        {
            if (coins != null)
            {
                int curCoins = IgSingletonClassic<IgPlayerProfile>.i.money;
                if(curCoins != _coins)
                {
                    string text;

                    // Above 999999, coins show in thousands with integer division: 1234567 becomes
                    // "1234 k".
                    if (curCoins > 999999)
                    {
                        text = (curCoins / 1000) + " k";
                    }
                    else
                    {
                        text = curCoins.ToString();
                    }

                    coins.text = text;
                    _coins = curCoins;
                    if(anim != null) anim.Play();
                }
            }

            if (gems != null)
            {
                int curGems = IgSingletonClassic<IgPlayerProfile>.i.gems;

                if (curGems != _gems)
                {
                    gems.text = curGems.ToString();
                    _gems = curGems;
                    if (animGems != null) animGems.Play();
                }
            }
        }

        private void _OnCoinsClick()
        {
            // The click is forwarded only while this panel's GameObject is active.
            if (!Util.IsActiveSafe(gameObject)) return;
            OnCoinsClick?.Invoke();
        }

        private void _OnGemsClick()
        {
            if (!Util.IsActiveSafe(gameObject)) return;
            OnGemsClick?.Invoke();
        }

        private void UpdateState()
        {
            // The coins button loses its ButtonExtension and its Selectable, but its GameObject
            // and the coins text stay. The field is nulled so later enables skip this step.
            if(coinsButton != null)
            {
                Selectable selectable = coinsButton.button;
                Util.DestroyImmediateSafe(coinsButton);
                if(selectable != null) Util.DestroyImmediateSafe(selectable);
                coinsButton = null;
            }

            if(gemsButton != null)
            {
                // The gems button's whole GameObject is destroyed and gems is cleared, so
                // UpdateValue stops writing gem text.
                Util.DestroyImmediateSafe(gemsButton.gameObject);
                gemsButton = null;
                gems = null;
            }
        }
    }
}
