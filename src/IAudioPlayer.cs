/*
 * Contract for speech playback at a given speed, with a completion callback.
 */
using System;
using System.Net.Http;

namespace TorlaDex {
    public interface IAudioPlayer {
        Action OnCompleted { get; set; }
        bool Speak(string textOrID, float speed);
        void Stop();
    }
}
