/*
 * Keeps one audio listener on the first active camera each frame, and plays button, UI and
 * blackout sounds while swapping between menu and room hum loops.
 */
using UnityEngine;

namespace IxriNo.Prototype
{
    [DefaultExecutionOrder(100)]
    public sealed class WorkshopAudio : MonoBehaviour
    {
        [SerializeField] Camera[] cameras;
        [SerializeField] Transform listener;
        [SerializeField] AudioSource buttons, ui, transition, menuHum, roomHum;
        [SerializeField] AudioClip buttonPress, uiClick, lightOut;

        void LateUpdate()
        {
            // Array order sets priority; with no active camera the listener keeps its last pose.
            foreach (var camera in cameras) if (camera && camera.isActiveAndEnabled)
            {
                listener.SetPositionAndRotation(camera.transform.position, camera.transform.rotation);
                return;
            }
        }
        public void PlayButton() { if (buttonPress) buttons.PlayOneShot(buttonPress); }
        public void PlayUI() { if (uiClick) ui.PlayOneShot(uiClick); }
        public void BeginMenu() { roomHum.Stop(); if (menuHum.clip) menuHum.Play(); }
        public void BeginBlackout() { menuHum.Stop(); if (lightOut) transition.PlayOneShot(lightOut); }
        /// <summary>
        /// The isPlaying check stops repeated BeginRoom calls from restarting the room loop.
        /// </summary>
        public void BeginRoom() { menuHum.Stop(); if (roomHum.clip && !roomHum.isPlaying) roomHum.Play(); }
    }
}
