/*
 * GetImage hands out one shared promise per address. An existing file path is read at once; any
 * other address is downloaded by a coroutine run on a lazily made GameObject. Both paths pass the
 * bytes to Resolve, which resolves or rejects. A rejected promise drops itself from the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Common.Services
{
    /// <summary>
    /// Loads a texture from a URL or a local file path, once per address.
    /// </summary>
    public static class ImageService
    {
        /// <summary>
        /// Holds promises still loading too, so two calls for one address share a single load.
        /// </summary>
        private static readonly Dictionary<string, IPromise<Texture2D>> cache = new Dictionary<string, IPromise<Texture2D>>();
        private static Loader loader;

        public static IPromise<Texture2D> GetImage(string url)
        {
            IPromise<Texture2D> cached;
            // A null or empty address skips the cache and gets a fresh rejected promise each time.
            if (!string.IsNullOrEmpty(url) && cache.TryGetValue(url, out cached))
            {
                return cached;
            }

            var promise = new Promise<Texture2D>();
            if (string.IsNullOrEmpty(url))
            {
                promise.Reject(new ArgumentException("No image address"));
                return promise;
            }

            // A failed load is not kept, so the next call tries again.
            cache[url] = promise;
            // Attached before loading starts, so a rejection inside the synchronous file branch
            // also takes the entry out.
            promise.Catch(_ => cache.Remove(url));
            // Any string naming an existing file is read from disk; anything else is treated as a
            // web address.
            if (File.Exists(url))
            {
                Resolve(promise, File.ReadAllBytes(url), url);
            }
            else
            {
                if (loader == null)
                {
                    // Made on the first download and reused for all later ones.
                    loader = new GameObject("ImageService").AddComponent<Loader>();
                }
                loader.StartCoroutine(Download(url, promise));
            }
            return promise;
        }

        private static IEnumerator Download(string url, Promise<Texture2D> promise)
        {
            var request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                promise.Reject(new Exception("Image download failed: " + url + " " + request.responseCode));
                yield break;
            }
            Resolve(promise, request.downloadHandler.data, url);
        }

        private static void Resolve(Promise<Texture2D> promise, byte[] data, string url)
        {
            // The 2x2 size is only a start, since LoadImage resizes the texture to the decoded
            // image. Naming it after the address ties it to its source.
            var texture = new Texture2D(2, 2) { name = url };
            if (texture.LoadImage(data))
            {
                promise.Resolve(texture);
            }
            else
            {
                promise.Reject(new Exception("Not an image: " + url));
            }
        }

        /// <summary>
        /// Has no members; it only gives StartCoroutine a MonoBehaviour to run on.
        /// </summary>
        private class Loader : MonoBehaviour
        {
        }
    }
}
