/*
 * Drives the player's paint gun. It holds the current colour as three 4-bit channels packed into
 * one ushort block value and mirrors it on the gun model. Each frame it either paints the targeted
 * block or copies that block's value. The constructor finds the gun parts and sets white, SetColor
 * feeds UpdatePaintGun, and DoPainting compares mPaintValue with the block picker's selection.
 * Static helpers convert between packed values, channels and Unity colours.
 */
using UnityEngine;
using System;

public class PlayerPainter {
    /// <summary>
    /// Slider heights: UpdatePaintGun lerps from ColorChannelMin at channel 0 to ColorChannelMax at
    /// channel 1, so an empty channel sits at 0.049, a full one at -0.05, and 0.5 gives -0.0005.
    /// </summary>
    public const float ColorChannelMax = -0.05f;
    public const float ColorChannelMin = 0.049f;

    public byte mR;
    public byte mG;
    public byte mB;
    public UInt16 mPaintValue;
    public Color mPaintColor;
    public LocalPlayerScript mPlayer;
    public GameObject mPaintGun;
    private Transform mPaintGunRed;
    private Transform mPaintGunGreen;
    private Transform mPaintGunBlue;
    private GameObject mPaintGunCurrent;

    public GameObject PaintGunLight;
    public ParticleSystem PaintGunEffect;

    /// <summary>
    /// Reused on every update; UpdatePaintGun clears it first so only the current colour is
    /// applied.
    /// </summary>
    MaterialPropertyBlock mpb = new MaterialPropertyBlock();

    public PlayerPainter(LocalPlayerScript player, GameObject paintGun)
    {
        this.mPlayer = player;
        this.mPaintGun = paintGun;
        this.PaintGunLight = GameObject.Find("PaintGun Light");
        this.PaintGunEffect = GameObject.Find("PaintEffect").particleSystem;

        // Scans direct children of the gun; each red, green and blue slider is the same-named
        // child one level below its holder, and any missing part throws before the gun is used.
        foreach (Transform t in paintGun.transform)
        {
            if (t.gameObject.name == "Paint Gun_R")
            {
                mPaintGunRed = t.FindChild("Paint Gun_R");
            }
            if (t.gameObject.name == "Paint Gun_G")
            {
                mPaintGunGreen = t.FindChild("Paint Gun_G");
            }
            if (t.gameObject.name == "Paint Gun_B")
            {
                mPaintGunBlue = t.FindChild("Paint Gun_B");
            }
            if (t.gameObject.name == "Paint Gun_Colour")
            {
                mPaintGunCurrent = t.gameObject;
            }
        }
        if (mPaintGunRed == null || mPaintGunGreen == null || mPaintGunBlue == null || mPaintGunCurrent == null)
        {
            throw new Exception("Missing paint gun components");
        }

        SetColor(15, 15, 15);
    }

    public void SetColor(byte r, byte g, byte b)
    {
        this.mR = r;
        this.mG = g;
        this.mB = b;
        // Four bits per channel: red in bits 8 to 11, green 4 to 7, blue 0 to 3, so (15,15,15)
        // gives 3840+240+15 = 4095. A channel above 15 spills into the next field up; g of 16 adds
        // 256, which lands in red's field.
        this.mPaintValue = (ushort)((r << 8) + (g << 4) + b);
        mPaintColor = FromRGB(r, g, b);
        UpdatePaintGun();
    }

    public void UpdatePaintGun()
    {
        mpb.Clear();
        mpb.AddColor("_Color", mPaintColor);
        (mPaintGunCurrent.renderer).SetPropertyBlock(mpb);
        // Each slider's local y follows its channel, with x and z kept.
        float h = Mathf.Lerp(ColorChannelMin, ColorChannelMax, mPaintColor.r);
        Vector3 vec = mPaintGunRed.localPosition;
        vec.y = h;
        mPaintGunRed.localPosition = vec;
        h = Mathf.Lerp(ColorChannelMin, ColorChannelMax, mPaintColor.g);
        vec = mPaintGunGreen.localPosition;
        vec.y = h;
        mPaintGunGreen.localPosition = vec;
        h = Mathf.Lerp(ColorChannelMin, ColorChannelMax, mPaintColor.b);
        vec = mPaintGunBlue.localPosition;
        vec.y = h;
        mPaintGunBlue.localPosition = vec;
    }


    public void DoPainting()
    {

        // Fire1 takes precedence over Fire3 in the same frame. Painting happens only when the
        // block's value differs, so holding the button on a block already this colour neither
        // rebuilds it nor replays the effects.
        if (Input.GetButton("Fire1"))
        {
            if (mPlayer.mPlayerBlockPicker.selectBlockSegment != null)
            {
                if (CubeHelper.IsPaintable(mPlayer.mPlayerBlockPicker.selectBlockType))
                {
                    UInt16 existingValue = mPlayer.mPlayerBlockPicker.selectBlockValue;
                    if (existingValue != mPaintValue)
                    {
                        // The picker position is local to the frustum; adding the frustum origin
                        // as long gives world coordinates.
                        long lx = (long)mPlayer.mPlayerFrustrum.mOriginX + (int)(mPlayer.mPlayerBlockPicker.selectBlockPos.x);
                        long ly = (long)mPlayer.mPlayerFrustrum.mOriginY + (int)(mPlayer.mPlayerBlockPicker.selectBlockPos.y);
                        long lz = (long)mPlayer.mPlayerFrustrum.mOriginZ + (int)(mPlayer.mPlayerBlockPicker.selectBlockPos.z);



                        // Rebuilds with the block's own type, changing only its value.
                        WorldScript.instance.BuildImmediate(mPlayer.mPlayerFrustrum, lx, ly, lz, (ushort)mPlayer.mPlayerBlockPicker.selectBlockType, (ushort)mPaintValue);

                        // PAINT LIGHT
                        Vector3 from = mPaintGunCurrent.transform.position;
                        Vector3 target = (WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos + new Vector3(0.5f, 0.5f, 0.5f));
                        Vector3 dir = target - from;
                        dir.Normalize();
                        // The light sits one unit back from the block centre, toward the gun.
                        this.PaintGunLight.transform.position = target - dir;
                        this.PaintGunLight.light.intensity = 8;
                        this.PaintGunLight.light.enabled = true;
                        this.PaintGunLight.light.color = mPaintColor;
                        this.PaintGunEffect.startColor = mPaintColor;
                        this.PaintGunEffect.transform.position = target;
                        this.PaintGunEffect.Emit(100);


                        AudioHUDManager.instance.PaintGunDraw();

                    }
                }
            }
        }
        else if (Input.GetButton("Fire3"))
        {
            if (mPlayer.mPlayerBlockPicker.selectBlockSegment != null)
            {
                if (CubeHelper.IsPaintable(mPlayer.mPlayerBlockPicker.selectBlockType))
                {
                    // Fire3 copies the targeted block's value as the current paint value and hands
                    // it to PaintPanel; mR, mG, mB and mPaintColor are not set here.
                    ushort newPaintValue = mPlayer.mPlayerBlockPicker.selectBlockValue;
                    if (newPaintValue != mPaintValue)
                    {
                        UnityEngine.Debug.Log("Pick paint color");
                        mPaintValue = newPaintValue;
                        PaintPanel.instance.SetCurrentColor(newPaintValue);
                    }
                }
            }
        }
    }

    public static Color FromRGB(byte r, byte g, byte b)
    {
        // Maps each channel from 0 to 15 onto 0 to 1; 15 gives 1, 7 gives about 0.467.
        return new Color((float)r / 15, (float)g / 15, (float)b / 15, 1);
    }


    public static Color FromValue(UInt16 lValue)
    {
        // Reverses the packing by shifting each 4-bit field down and masking it.
        byte r = (byte)((lValue >> 8) & 0x0F);
        byte g = (byte)((lValue >> 4) & 0x0F);
        byte b = (byte)((lValue >> 0) & 0x0F);
        return FromRGB(r, g, b);
    }

    public static ushort packColor(int r, int g, int b)
    {
        return (ushort)((r << 8) + (g << 4) + b);
    }

    /// <summary>
    /// Interpolates each channel separately; Mathf.Lerp clamps t to 0..1 and the byte cast
    /// truncates, so red 0 to 15 at t 0.5 gives 7, and 0 with 4095 at 0.5 gives 0x777, which is
    /// 1911.
    /// </summary>
    public static ushort LerpColor(ushort col1, ushort col2, float t)
    {
        byte r = (byte)((col1 >> 8) & 0x0F);
        byte g = (byte)((col1 >> 4) & 0x0F);
        byte b = (byte)((col1 >> 0) & 0x0F);

        byte r2 = (byte)((col2 >> 8) & 0x0F);
        byte g2 = (byte)((col2 >> 4) & 0x0F);
        byte b2 = (byte)((col2 >> 0) & 0x0F);

        return packColor((byte)Mathf.Lerp(r, r2, t), (byte)Mathf.Lerp(g, g2, t), (byte)Mathf.Lerp(b, b2, t));


    }
}
