/*
 * Loads a DDS file from disk into a Texture2D once and gives the cached texture to each caller
 * through a callback. getTexture starts loadTexture as a coroutine on the supplied MonoBehaviour.
 * The first call reads and decodes the file with LoadTextureDXT. Later calls get the cached
 * result, and calls that arrive while _running is set wait in _callbacks until the load empties
 * the queue.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class AsyncTexture {
    private Texture2D _resultTexture;
    private MonoBehaviour _behaviour;

    private string _filePath;
    private bool _running;
    private Queue<Action<Texture2D>> _callbacks = new Queue<Action<Texture2D>>();


    public AsyncTexture(MonoBehaviour behaviour, string filePath) {
        _filePath = filePath;
        _behaviour = behaviour;
    }

    public void getTexture(Action<Texture2D> callback) {
        _behaviour.StartCoroutine(loadTexture(callback));
    }

    /// <summary>
    /// The body has no yield return, so Unity runs it to the end inside StartCoroutine, and every
    /// callback fires before getTexture returns.
    /// </summary>
    private IEnumerator loadTexture(Action<Texture2D> callback) {
        //already loaded earlier
        if (_resultTexture != null) {
            callback(_resultTexture);
            yield break;
        }

        //add callback to queue and check if file is already loading
        if (_resultTexture == null && _running) {
            _callbacks.Enqueue(callback);
            yield break;
        }

        //file has not yet loaded and it's not started yet
        _running = true;
        _callbacks.Enqueue(callback);

        // The finally clears _running even if reading or decoding throws, so a later getTexture
        // tries the load again. The callback queued here stays in the queue and is served by that
        // later load.
        try {
            _resultTexture = LoadTextureDXT(File.ReadAllBytes(_filePath),
                                                            TextureFormat.DXT5);
        } finally {
            _running = false;
        }
        while (_callbacks.Count > 0) {
            _callbacks.Dequeue()(_resultTexture);
        }
    }

    public static Texture2D LoadTextureDXT(byte[] ddsBytes, TextureFormat textureFormat) {
        if (textureFormat != TextureFormat.DXT1 && textureFormat != TextureFormat.DXT5)
            throw new Exception("Invalid TextureFormat. Only DXT1 and DXT5 formats are supported by this method.");

        byte ddsSizeCheck = ddsBytes[4];
        if (ddsSizeCheck != 124)
            throw new Exception("Invalid DDS DXTn texture. Unable to read");  //this header byte should be 124 for DDS image files

        // Height and width are little-endian 16-bit values. For example, 0x00 at byte 12 and 0x02
        // at byte 13 give 2*256+0 = 512.
        int height = ddsBytes[13] * 256 + ddsBytes[12];
        int width = ddsBytes[17] * 256 + ddsBytes[16];

        // Everything after the first 128 bytes is passed to the texture as raw compressed data,
        // and the texture is created with mipmaps enabled.
        int DDS_HEADER_SIZE = 128;
        byte[] dxtBytes = new byte[ddsBytes.Length - DDS_HEADER_SIZE];
        Buffer.BlockCopy(ddsBytes, DDS_HEADER_SIZE, dxtBytes, 0, ddsBytes.Length - DDS_HEADER_SIZE);

        Texture2D texture = new Texture2D(width, height, textureFormat, true);
        texture.LoadRawTextureData(dxtBytes);
        texture.Apply();

        return (texture);
    }
}
