/*
 * Extension methods that style an avatar Image: applyAvatarColor tints it through toColor and
 * picks a material from MainGame.instance.avatarMaterials by the color's ordinal.
 */
using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;

public static class AvatarExtensions
{
    public static void applyAvatarColor(this Image avatarImage, AvatarContext.Color color)
    {
        avatarImage.color = color.toColor();

        if (color == AvatarContext.Color.NONE)
        {
            // No Hologram, no Material needed
            avatarImage.material = null;
        }
        else if ((int)color <= MainGame.instance.avatarMaterials.Count - 1)
        {
            // With five materials, GLITCH (4) gets material 4, while GRADIENT_1 (5) fails the
            // check and keeps the current material.
            avatarImage.material = MainGame.instance.avatarMaterials[(int)color];
        }
    }

    public static Color32 toColor(this AvatarContext.Color color)
    {
        Color32 retVal = new Color32(69, 69, 69, 255);

        switch (color)
        {
            default:
                // Every value falls to default and returns white.
                retVal = Color.white;
                break;
        }

        return retVal;
    }
}
