using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Сделано для текущих/выполненных челленджей.
/// </summary>
public class IgChallengeBarClass : MonoBehaviour
{
    /// <summary>
    /// Fills two clipped bars toward an award mark: slider_old up to the old score and slider_new
    /// from there to the new score. SetBarElements must run before any other call.
    /// </summary>
    private SimpleSprite slider_new, slider_old;
    private SpriteText countText;
    private IgAutoSetupIcon rewardIcon;
    private SpriteText rewardText;
    private List<IgDatabase.AwardMark> awardMarks;
    
    /// <summary>
    /// Остановка анимации
    /// </summary>
    private bool stop = false;

    /// <summary>
    /// Задание элементов слайдера.
    /// </summary>
    /// <param name="sl_n">Слайдер с новыми очками</param>
    /// <param name="sl_o">Слайдер со старыми очками</param>
    /// <param name="pr">Количество очков</param>
    /// <param name="ri">Иконка награды</param>
    /// <param name="rt">Количество очков в награду</param>
    public void SetBarElements(SimpleSprite sl_n, SimpleSprite sl_o, SpriteText pr, IgAutoSetupIcon ri, SpriteText rt)
    {
        slider_old = sl_o;
        slider_new = sl_n;
        countText = pr;
        rewardIcon = ri;
        rewardText = rt;
        // The mark lookups below assume marks in ascending progress and at least one mark.
        awardMarks = IgDatabase.i.challengeMarks;
    }

    /// <summary>
    /// Установить слайдер в определенное положение
    /// </summary>
    /// <param name="p_old">Положение старого слайдера.</param>
    /// <param name="p_new">Положение нового слайдера.</param>
    private void SetSliderPositions(float p_old, float p_new, float slider_length)
    {
        // Each clip rectangle is given by three corners in local space (top-left, top-right,
        // bottom-left), then moved to world space. With width 200, p_old 30 and length 100, the
        // old bar is clipped to x from -100 to -40.
        Rect3D cRect = new Rect3D(Vector3.zero, Vector3.zero, Vector3.zero);
        slider_old.TruncateRight(p_old / slider_length);
        cRect.FromPoints(
              new Vector3(slider_old.width * -0.5f, slider_old.height / 2, 0)
            , new Vector3(slider_old.width * (p_old / slider_length - 0.5f), slider_old.height / 2, 0)
            , new Vector3(slider_old.width * -0.5f, -slider_old.height / 2, 0));
        cRect.MultFast(slider_old.gameObject.transform.localToWorldMatrix);
        slider_old.ClippingRect = cRect;
        cRect.FromPoints(
              new Vector3(slider_new.width * (p_old / slider_length - 0.5f), slider_new.height / 2, 0)
            , new Vector3(slider_new.width * (p_new / slider_length - 0.5f), slider_new.height / 2, 0)
            , new Vector3(slider_new.width * (p_old / slider_length - 0.5f), -slider_new.height / 2, 0));
        cRect.MultFast(slider_new.gameObject.transform.localToWorldMatrix);
        slider_new.ClippingRect = cRect;
        // Adding 0.1 before truncation absorbs float error in interpolated values, e.g. 29.95
        // shows as 30. The text shows the old value over the mark, like "30/100".
        countText.Text = ((int)(p_old + 0.1f)).ToString() + "/" + slider_length.ToString();
    }

    /// <summary>
    /// Воспроизведение анимации
    /// </summary>
    /// <param name="p_old">Количество старых очков.</param>
    /// <param name="p_new">Количество новых очков.</param>
    /// <param name="speed">Значение в секунду.</param>
    /// <param name="onEndAnimation">Разовый делегат на конец секвенции. Можно указать null.</param>
    /// <param name="pause">Разовый делегат на прекращение секвенции. Можно указать null.</param>
    public void PlaySliderAnimation(int p_old, int p_new, float speed, Action onEndAnimation, Func<bool> pause = null)
    {
        // Reset so an earlier StopAnimation does not cancel the new run at once.
        stop = false; 
        RadicalRoutine.Create(SliderAnimation(p_old, p_new, speed, onEndAnimation, pause)).Run();
    }

    public void ShowSlider(int p_old, int p_new)
    {
        // The target is the first mark at or above p_new, or the last mark if p_new is beyond all
        // of them. Marks 50, 100, 200 with p_new 120 pick 200.
        int pos = awardMarks.Count - 1;
        for (int i = 0; i < awardMarks.Count; i++)
        {
            if (awardMarks[i].progress >= p_new)
            {
                pos = i;
                break;
            }
        }
        // With no change and the score exactly on a mark that is not the last, the next mark is
        // used, so 100 → 100 shows against 200 instead of a full bar.
        if (awardMarks[pos].progress == p_old && p_old == p_new && pos < awardMarks.Count - 1)
            pos++;
        SetSliderPositions(p_old, p_new, awardMarks[pos].progress);
        SetupReward(pos);
    }

    private void SetupReward(int mark)
    {
        IgCurrencyConverter.Price rew = IgCurrencyConverter.GetChallengeReward(awardMarks[mark]);
        // Only gem and money rewards get an icon and amount; any other currency shows an empty
        // icon and no text.
        switch (rew.curr)
        {
            case (IgCurrency.Gems):
                rewardIcon.SetupCurrencyIcon(IgCurrency.Gems);
                rewardText.Text = "+" + rew.price.ToString();
                break;
            case (IgCurrency.Money):
                rewardIcon.SetupIcon("COINS_MED");
                rewardText.Text = "+" + rew.price.ToString();
                break;
            default:
                rewardIcon.SetupEmptyIcon();
                rewardText.Text = string.Empty;
                break;
        }


    }

    /// <summary>
    /// Корутина анимации полосы каждой марки.
    /// </summary>
    /// <param name="p_old">Старое количество очков.</param>
    /// <param name="p_new">Новое количество очков.</param>
    /// <param name="speed">Скорость марки.</param>
    /// <param name="onEndAnimation">Разовый делегат на конец секвенции. Можно указать null.</param>
    /// <param name="pause">Разовый делегат на прекращение секвенции. Можно указать null.</param>
    private IEnumerator SliderAnimation(int p_old, int p_new, float speed, Action onEndAnimation, Func<bool> pause)
    {
        // Segments cover every mark above p_old up to p_new, plus the first mark above p_old even
        // when p_new does not reach it.
        int[] endMarks = new int[0];
        for (int i = 0; i < awardMarks.Count; i++)
        {
            if (awardMarks[i].progress > p_old)
            {
                if (endMarks.Length == 0 || awardMarks[i].progress <= p_new)
                {
                    IgUtils.ArrayAppend(ref endMarks, i);
                }
            }
        }
        if (endMarks.Length > 0)
        {

            // If p_new lands exactly on a mark that is not the last, the next mark is added, so
            // the bar ends on the next goal. Marks 50, 100, 200 with 40 → 100 give segments 50,
            // 100 and 200, the last one with no movement.
            int last_mark = endMarks[endMarks.Length - 1];
            if (awardMarks[last_mark].progress == p_new && last_mark < awardMarks.Count - 1)
            {
                IgUtils.ArrayAppend(ref endMarks, last_mark + 1);
            }
        }
        else
        {
            // With no mark above p_old, the last mark is used.
            endMarks = new int[] { awardMarks.Count - 1 };
        }

        int startPos = p_old;
        for (int i = 0; i < endMarks.Length; i++)
        {
            SetupReward(endMarks[i]);
            int aw_progr = awardMarks[endMarks[i]].progress;
            int endPos = Mathf.Min(aw_progr, p_new);
            int length = awardMarks[endMarks[i]].progress;
            // Duration is speed times the fraction of the bar covered: speed 2 over 50 points of a
            // 100 mark takes 1 second.
            float time = (speed * (endPos - startPos)) / length;
            float t = 0.0f;
            while (t <= time)
            {
                SetSliderPositions(Interpolate(startPos, endPos, t / time), endPos, length);
                if (pause != null && pause())
                {
                    yield return null;
                }
                t += IgUtils.RealTimeStep();
                yield return null;
                //Распознавание прерывания.
                if (stop)
                {
                    // Stopping ends the routine without calling onEndAnimation.
                    yield break;
                }
            }
            startPos = endPos;
            SetSliderPositions(endPos, endPos, length);
            
            // The reward animation plays only when the segment actually reached its mark, and the
            // next segment waits until it finishes.
            if (rewardIcon.animation != null && endPos == aw_progr)
                {
                    rewardIcon.animation.Play();
                    while (rewardIcon.animation.isPlaying)
                    {
                        yield return null;
                    }
                }
            yield return null;
        }
        if (onEndAnimation != null)
        {
            onEndAnimation();
        }
    }

    /// <summary>
    /// Интерполяция.
    /// </summary>
    /// <param name="a">Начальное значение</param>
    /// <param name="b">Конечное значение</param>
    /// <param name="t">Коэффициент интерполяции</param>
    private float Interpolate(float a, float b, float t)
    {
        // Clamping makes the frame that overshoots time land exactly on the end value.
        return a + (b - a) * Mathf.Clamp01(t);
    }

    /// <summary>
    /// Остановить анимацию.
    /// </summary>
    public void StopAnimation()
    {
        stop = true;
    }
}
