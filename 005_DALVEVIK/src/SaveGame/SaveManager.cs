/*
 * Keeps one storage container open and reads or writes a single save file in it. When device
 * selection is allowed and no device is held, Update starts the asynchronous storage selector; its
 * callback opens the container. A failed open or a disconnected device clears StorageDevice, so
 * the next Update asks again. Load falls back to a new save when the file is missing or fails to
 * load, and Save writes only while the container's device is connected.
 */
using System;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using DeRail_2D.Components.Sound;

namespace DALVEVIK.SaveGame
{
    /// <summary>
    /// This class manages the saving and loading of files
    /// </summary>
    public class SaveManager
    {
        public static SaveManager Instance = null;

        public bool Loaded { get; protected set; }
        public static bool AllowDeviceSelection = false;

        public StorageContainer StorageContainer;
        public StorageDevice StorageDevice;

        public SaveManager()
        {
            // Instance refers to the SaveManager constructed last.
            Instance = this;
            Loaded = false;
        }

        IAsyncResult StorageSelection;
        void ShowSelectorCallback(IAsyncResult result)
        {
            StorageDevice = StorageDevice.EndShowSelector(result);

            if (StorageDevice != null)
            {
                StorageDevice.BeginOpenContainer("Sample Studio\\DALVEVIK", OpenContainerCallback, null);
            }
        }

        void OpenContainerCallback(IAsyncResult result)
        {
            try
            {
                StorageContainer = StorageDevice.EndOpenContainer(result);
            }
            catch (Exception)
            {
            }
            // A device that is no longer connected is dropped, so that Update shows the selector
            // again.
            if (StorageDevice != null && !StorageDevice.IsConnected)
                StorageDevice = null;

            // If EndOpenContainer threw, StorageContainer keeps its earlier value; when that is
            // null, the device is dropped too.
            if (StorageContainer == null)
                StorageDevice = null;
        }

        public void Update(float dt)
        {
            if (AllowDeviceSelection)
            {
                // Waits while the Guide is visible, and any exception is swallowed, so the next
                // Update tries again.
                if (StorageDevice == null && !Guide.IsVisible)
                {
                    try
                    {
                        StorageSelection = StorageDevice.BeginShowSelector(ShowSelectorCallback, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Load()
        {
            if (StorageContainer == null)
                return;
            // The || short-circuits: SaveGame.Load runs only if the file exists, and a false
            // result from it also starts a new save.
            if (!StorageContainer.FileExists("SaveGame.compsav") || !SaveGame.Load(StorageContainer.OpenFile("SaveGame.compsav", FileMode.Open)))
            {
                SaveGame.NewSave();
            }
            // Loaded is set even when a fresh save had to be made.
            Loaded = true;
        }

        public void Save()
        {
            try
            {
                if (StorageContainer != null && StorageContainer.StorageDevice.IsConnected)
                {
                    // Create truncates an existing file, so a shorter save leaves no old bytes after
                    // its end.
                    SaveGame.Current.Save(StorageContainer.OpenFile("SaveGame.compsav", FileMode.Create));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
