/*
 * Plays one audio file at a time through a single shared Android MediaPlayer and reports position
 * and duration in seconds. A static constructor creates the lock object and the one instance.
 * Every member takes that lock and works on the instance's player, so calls through any
 * TalkLogPlayer object act on the same player. Play, Pause, Stop and seeking do nothing while the
 * player is null, so Load must come first. Dispose releases the player until the next Load.
 */
using System;
using Android.Media;
using Android.Net;
using Java.Lang;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;

namespace Galrinor.Droid
{
    public class TalkLogPlayer : ITalkLogPlayer
    {
        //=====================================================
        // Private Object
        //=====================================================
        private static TalkLogPlayer _instance = null;
        /// <summary>
        /// Serializes every access to the shared player across threads.
        /// </summary>
        private static object _syncObj;

        /// <summary>
        /// Null until Load succeeds, and null again after Dispose or a failed Load.
        /// </summary>
        private MediaPlayer player;

        //=====================================================
        // static ctor
        //=====================================================
        static TalkLogPlayer()
        {
            // The lock object is created first because GetInstance locks on it.
            _syncObj = new object();
            _instance = new TalkLogPlayer();
        }

        //=====================================================
        // Public Method
        //=====================================================
        static public TalkLogPlayer GetInstance()
        {
            lock (_syncObj)
            {
                if (_instance == null)
                {
                    _instance = new TalkLogPlayer();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Stop, Release and Dispose free the native player. The singleton itself stays usable, and
        /// a later Load creates a new player.
        /// </summary>
        public void Dispose()
        {
            lock (_syncObj)
            {
                if (_instance.player != null)
                {
                    _instance.player.Stop();
                    _instance.player.Release();
                    _instance.player.Dispose();
                    _instance.player = null;
                }
            }
        }

        public void Load(string filePath)
        {
            lock (_syncObj)
            {
                // Any previous player is released first, so only one file is open at a time.
                if (_instance.player != null)
                {
                    _instance.player.Stop();
                    _instance.player.Release();
                    _instance.player.Dispose();
                    _instance.player = null;
                }

                try
                {
                    global::Android.Net.Uri uri = global::Android.Net.Uri.Parse("file://" + filePath);
                    _instance.player = new MediaPlayer();
                    _instance.player.SetDataSource(global::Android.App.Application.Context, uri);
                    // Prepare is synchronous, so Load returns only once the player is ready to
                    // play.
                    _instance.player.Prepare();
                }
                catch (IllegalStateException igs)
                {
                    // On IllegalStateException the new player stays assigned. Any other failure
                    // disposes the player and leaves it null.
                    EventLogger.LogWarn("iMESH", $"TalkLogPlayer.Load IllegalStateException.");
                }
                catch (System.Exception ex)
                {
                    if (_instance.player != null)
                    {
                        _instance.player.Dispose();
                        _instance.player = null;
                    }
                }
            }
        }

        public void Play()
        {
            lock (_syncObj)
            {
                if (_instance.player != null)
                {
                    // Start is skipped while already playing, and Pause below acts only while
                    // playing, so repeated calls do nothing extra.
                    if (!_instance.player.IsPlaying)
                    {
                        _instance.player.Start();
                    }
                }
            }
        }

        public void Pause()
        {
            lock (_syncObj)
            {
                if (_instance.player != null)
                {
                    if (_instance.player.IsPlaying)
                    {
                        _instance.player.Pause();
                    }
                }
            }
        }
        
        public void Stop()
        {
            lock (_syncObj)
            {
                if (_instance.player != null)
                {
                    _instance.player.Stop();
                    // A stopped MediaPlayer must be prepared again before it can start, so Stop
                    // leaves the file ready for Play.
                    _instance.player.Prepare();
                }
            }
        }

        public double CurrentTime
        {
            get
            {
                lock (_syncObj)
                {
                    if (_instance.player != null)
                    {
                        try
                        {
                            // The position is in milliseconds, so 2500 becomes 2.5 seconds. With
                            // no player, or on an IllegalStateException, the getter returns 0.
                            return _instance.player.CurrentPosition * 0.001f;
                        }
                        catch (IllegalStateException igs)
                        {
                            EventLogger.LogWarn("iMESH", $"TalkLogPlayer.CurrentPosition get IllegalStateException.");
                        }
                    }
                    return 0;
                }
            }
            set
            {
                lock (_syncObj)
                {
                    if (_instance.player != null)
                    {
                        // Converts seconds back to whole milliseconds by truncating, so 1.2345
                        // seconds seeks to 1234.
                        _instance.player.SeekTo((int)(value * 1000));
                    }
                }
            }
        }

        public double Duration
        {
            get
            {
                lock (_syncObj)
                {
                    if (_instance.player != null)
                    {
                        try
                        {
                            // The duration is also in milliseconds and is converted to seconds. It
                            // returns 0 with no player or on an IllegalStateException.
                            return _instance.player.Duration * 0.001f;
                        }
                        catch (IllegalStateException igs)
                        {
                            EventLogger.LogWarn("iMESH", $"TalkLogPlayer.Duration get IllegalStateException.");
                        }
                    }
                    return 0;
                }
            }
        }

        public bool IsPlaying
        {
            get
            {
                lock (_syncObj)
                {
                    if (_instance.player != null)
                    {
                        try
                        {
                            // Returns false when no player is loaded or when the state query
                            // throws.
                            return _instance.player.IsPlaying;
                        }
                        catch (IllegalStateException igs)
                        {
                            EventLogger.LogWarn("iMESH", $"TalkLogPlayer.IsPlaying get IllegalStateException.");
                        }
                    }
                    return false;
                }
            }
        }
    }
}
