/*
 * Wraps the ad calls of a Unity singleton: it reports whether rewarded and interstitial ads are
 * loaded, shows them, and routes the results to GameManager and GameDataManager by the video type
 * stored on GameManager. Interstitial requests for open, end, pause and resume go through
 * FetchAndShowBigAD, which either runs the show callback at once or stores the callbacks and a
 * start time so that Update retries every frame. Pause and resume requests wait for an interval
 * measured from timestamps that ResetTimer records after ShowBigAd has set the matching flag. The
 * store, share, URL and score methods only log or do nothing.
 */
using System;
using UnityEngine;

namespace merge2048
{
    public class GAEvent : SingletonMono<GAEvent>
    {
        #pragma warning disable CS0414
        private int m_FirstMergeNum;
        #pragma warning restore CS0414
        private int m_HasProductsInfo;

        public bool FetchVideo()
        {
            return AdManager.Instance.IsRewardLoaded();
        }

        public bool FetchBigAd(EAdName ad)
        {
            // The ad argument is ignored, so the result is true only when an interstitial is
            // loaded and GameDataManager.instance.AD is on.
            return AdManager.Instance.IsInterLoaded() && GameDataManager.instance.AD;
        }

        public void ShowBigAd(EAdName ad)
        {
            AdManager.Instance.ShowFull(OnBigAdCloseCallBack);

            // A resume ad raises the pause interval to 35 seconds and sets the resume interval to
            // 15, while a pause ad sets the pause interval back to 20. The dates used with these
            // intervals are stamped later by ResetTimer.
            if (ad == EAdName.resume)
            {
                m_PauseInterval = 35;
                m_ResumeInterval = 15;
                m_Resume = true;
            }
            else if (ad == EAdName.pause)
            {
                m_PauseInterval = 20;
                m_Pause = true;
            }
        }

        public void OnBigAdCloseCallBack()
        {
            GameManager.instance.BigVideoEnd(true);
        }

        public void ResetTimer()
        {
            // Each date is stamped only when ShowBigAd set its flag, and the flag is then cleared
            // so that a second call leaves the date unchanged.
            if (m_Resume == true)
            {
                m_ResumeDate = DateTime.Now;
                m_Resume = false;
            }
            if (m_Pause == true)
            {
                m_PauseDate = DateTime.Now;
                m_Pause = false;
            }
        }

        public void ShowVideo()
        {
            if (FetchVideo())
            {
                // When no rewarded ad is loaded, nothing is shown and neither result callback
                // runs.
                AdManager.Instance.ShowReward((bool success) =>
                {
                    if (success)
                    {
                        OnRewardedVideoFinishCallBack();
                    }
                    else
                    {
                        OnRewardedVideoFailCallBack();
                    }
                });
            }
        }

        public void OnRewardedVideoFinishCallBack()
        {
            // Both the success and failure paths set IsCallBack to 2.
            GameManager.instance.IsCallBack = 2;
            switch (GameManager.instance.VideoType)
            {
                case EAdName.test:
                    GameManager.instance.RewardVideoEnd(true);
                    break;
                case EAdName.overVideo:
                    GameManager.instance.RewardVideoGetMoney(true);
                    break;
                case EAdName.doubleVideo:
                    GameDataManager.instance.DoubleMoney();
                    break;
            }

            // Resetting VideoType to unknow keeps a later result from granting the same reward
            // again.
            GameManager.instance.VideoType = EAdName.unknow;
        }

        public void OnRewardedVideoFailCallBack()
        {
            GameManager.instance.IsCallBack = 2;
            switch (GameManager.instance.VideoType)
            {
                case EAdName.test:
                    GameManager.instance.RewardVideoEnd(false);
                    break;
                case EAdName.overVideo:
                    GameManager.instance.RewardVideoGetMoney(false);
                    break;
                // A failed doubleVideo grants nothing.
                case EAdName.doubleVideo:
                    break;
            }

            GameManager.instance.VideoType = EAdName.unknow;
        }

        public void ShowGameCenter()
        {
            Debug.Log("game center");
        }

        public void SubmitScore(int score)
        {
            Debug.Log("submit score");
        }


        #pragma warning disable CS0414
        private bool m_Pause;
        private float m_PauseInterval = 20;
        private DateTime m_PauseDate;
        private bool m_Resume;
        private float m_ResumeInterval = 15;
        private DateTime m_ResumeDate;
        #pragma warning restore CS0414

        public void Share(int score)
        {
        }

        public void NoAD()
        {
        }

        public void Purchase100()
        {
        }

        public void Purchase550()
        {
        }

        public void Purchase1150()
        {
        }

        public void Restore()
        {
        }

        public void HideBanner()
        {
            AdManager.Instance.HideBanner();
        }

        public DateTime GetUTC()
        {
            // This returns UTC, while the ad timers use local DateTime.Now.
            return DateTime.UtcNow;
        }

        public void OpenUrl()
        {
        }

        public void ShowBigEndAd(Action action, Action gaevent = null, Action noad = null)
        {
            FetchAndShowBigAD(EAdName.end, action, gaevent, noad);
        }

        public void ShowOpenAd(Action action, Action gaevent = null, Action noad = null)
        {
            FetchAndShowBigAD(EAdName.open, action, gaevent, noad);
        }

        public void ShowPauseAd(Action action, Action gaevent = null, Action noad = null)
        {
            FetchAndShowBigAD(EAdName.pause, action, gaevent, noad);
        }

        public void ShowResumeAd(Action action, Action gaevent = null, Action noad = null)
        {
            FetchAndShowBigAD(EAdName.resume, action, gaevent, noad);
        }

        #pragma warning disable CS0414
        private Action m_ShowAdCallBack;
        private Action m_GaEventCallBack;
        private Action m_NoadCallBack;
        private bool m_FetchAd;
        private float m_StartFetchTime;
        private EAdName m_adName;
        #pragma warning restore CS0414

        /// <summary>
        /// Only the retry flag and ad type are cleared; the stored callbacks remain until the next
        /// request overwrites them.
        /// </summary>
        public void StopFetchAd()
        {
            m_FetchAd = false;
            m_adName = EAdName.unknow;
        }

        public void FetchAndShowBigAD(EAdName ADType, Action action, Action gaevent, Action noad)
        {
            // resetTime stays 0 for open, end and any other type, so those requests take the
            // immediate path below.
            float resetTime = 0;
            switch (ADType)
            {
                case EAdName.open:
                case EAdName.end:
                    m_StartFetchTime = Time.time;
                    break;
                case EAdName.resume:
                    {
                        // For example, with a 15 second interval and ResetTimer run 5 seconds ago,
                        // resetTime is 10 and the request is deferred 10 seconds. Run 20 seconds
                        // ago, it is -5 and the ad is tried now. A date that was never stamped is
                        // DateTime.MinValue, so resetTime is negative.
                        TimeSpan ts = (DateTime.Now.Subtract(m_ResumeDate));
                        resetTime = m_ResumeInterval - (float)ts.TotalSeconds;
                        m_StartFetchTime = Time.time + resetTime;
                        break;
                    }
                case EAdName.pause:
                    {
                        TimeSpan ts = (DateTime.Now.Subtract(m_PauseDate));
                        resetTime = m_PauseInterval - (float)ts.TotalSeconds;
                        m_StartFetchTime = Time.time + resetTime;
                        break;
                    }
            }

            // With ads off, only noad is kept. Because m_StartFetchTime is already set, Update
            // calls it once that time is reached, so a delayed pause or resume also delays noad.
            if (!GameDataManager.instance.AD)
            {
                m_NoadCallBack = noad;
                return;
            }

            m_ShowAdCallBack = action;
            // In the deferred case, gaevent is held as well so that Update runs it when the wait
            // ends.
            if (resetTime > 0)
            {
                m_FetchAd = true;
                m_adName = ADType;
                m_GaEventCallBack = gaevent;
            }
            else
            {
                // In the immediate case, gaevent runs now. action runs only if an ad is already
                // loaded; otherwise the request is left for Update to retry, and action stays
                // stored.
                m_GaEventCallBack = null;
                if (gaevent != null)
                {
                    gaevent();
                }
                if (FetchBigAd(ADType))
                {
                    if (action != null)
                    {
                        action();
                    }
                    m_ShowAdCallBack = null;
                    m_FetchAd = false;
                }
                else
                {
                    m_FetchAd = true;
                    m_adName = ADType;
                }
            }
        }

        void Update()
        {
            // A value of 1 is reset to 0 on the next frame.
            if (HasProductsInfo == 1)
            {
                m_HasProductsInfo = 0;
            }

            // Nothing happens before the start time. After it, the pending gaevent runs once, then
            // each frame checks for a loaded ad until action runs and StopFetchAd ends the retry.
            // noad is called here whether or not an ad request is pending.
            if (Time.time >= m_StartFetchTime)
            {
                if (m_FetchAd)
                {
                    if (m_GaEventCallBack != null)
                    {
                        m_GaEventCallBack();
                        m_GaEventCallBack = null;
                    }
                    if (FetchBigAd(m_adName))
                    {
                        if (m_ShowAdCallBack != null)
                        {
                            m_ShowAdCallBack();
                            m_ShowAdCallBack = null;
                        }
                        StopFetchAd();
                    }
                }
                if (m_NoadCallBack != null)
                {
                    m_NoadCallBack();
                    m_NoadCallBack = null;
                }
            }
        }

        #pragma warning disable CS0414
        private float m_GameTime;
        #pragma warning restore CS0414

        public int HasProductsInfo
        {
            get => m_HasProductsInfo;
            set => m_HasProductsInfo = value;
        }

        /// <summary>
        /// open, resume, pause and end select interstitial timing, test, overVideo and doubleVideo
        /// select reward handling, and unknow marks no request.
        /// </summary>
        public enum EAdName
        {
            unknow,
            open,
            resume,
            pause,
            end,
            test,
            overVideo,
            doubleVideo,
        }
    }
}
