/*
 * Enumerates three responses, None, Prompt and Force, for a storage device selector event.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace DorroTia
{
    public enum StorageDeviceSelectorEventResponse
    {
        None,
        Prompt,
        Force
    }
}
