/*
 * Keeps one storage device chosen through the Guide's asynchronous selector and watches it each
 * frame. PromptForDevice only sets a flag. Update starts the selector, polls its IAsyncResult and
 * stores the result in Device. It raises DeviceSelectorCanceled when no device comes back, or
 * DeviceDisconnected when a connected device goes away. After either event, a Force response from
 * a handler queues the selector again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace DorroTia
{
    /// <summary>
    /// Asks the Guide for a storage device and keeps track of it.
    /// </summary>
    public class StorageDeviceManager : GameComponent
    {
        bool showDeviceSelector;
        bool wasConnected;
        IAsyncResult selectorResult;

        public PlayerIndex PlayerToPrompt { get; set; }
        public StorageDevice Device { get; private set; }

        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;

        public StorageDeviceManager(Game game)
            : base(game)
        {
        }

        public void PromptForDevice()
        {
            // The selector is shown on the next Update, once at a time
            if (selectorResult == null)
            {
                showDeviceSelector = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // A null Device counts as not connected, so a canceled selection that replaces a
            // connected device also raises DeviceDisconnected on the next Update.
            bool isConnected = Device != null && Device.IsConnected;
            // Fires only on the connected-to-disconnected change; wasConnected is refreshed every
            // frame, so each loss raises the event once.
            if (wasConnected && !isConnected)
            {
                StorageDeviceEventArgs args = new StorageDeviceEventArgs();
                if (DeviceDisconnected != null)
                {
                    DeviceDisconnected(this, args);
                }
                HandleEventResponse(args);
            }
            wasConnected = isConnected;

            // Runs after the disconnect check, so a Force answer there opens the selector in this
            // same Update; a Force after a cancel waits for the next Update.
            if (showDeviceSelector && selectorResult == null)
            {
                showDeviceSelector = false;
                selectorResult = Guide.BeginShowStorageDeviceSelector(PlayerToPrompt, null, null);
            }

            if (selectorResult != null && selectorResult.IsCompleted)
            {
                Device = Guide.EndShowStorageDeviceSelector(selectorResult);
                // Cleared so that PromptForDevice, or a Force response, can start a new selector.
                selectorResult = null;

                if (Device == null)
                {
                    StorageDeviceEventArgs args = new StorageDeviceEventArgs();
                    if (DeviceSelectorCanceled != null)
                    {
                        DeviceSelectorCanceled(this, args);
                    }
                    HandleEventResponse(args);
                }
            }

            base.Update(gameTime);
        }

        void HandleEventResponse(StorageDeviceEventArgs args)
        {
            // Force: the game cannot go on without a device, so ask again
            if (args.EventResponse == StorageDeviceSelectorEventResponse.Force)
            {
                showDeviceSelector = true;
            }
        }
    }
}
