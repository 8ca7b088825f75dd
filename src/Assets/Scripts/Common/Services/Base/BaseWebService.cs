/*
 * Gives subclasses promise-based HTTP calls that run as coroutines through a size-limited queue.
 * Each public-facing helper builds a UnityWebRequest, creates a promise, queues a SendCoroutine
 * for it and returns the promise at once. The coroutine adds the shared headers, sends the
 * request, publishes a log line, sorts failures into exception types and then resolves or rejects
 * the promise. InitQueue must run before any request, ClearQueue or ActiveCoroutines, since all of
 * them use the queue it creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Requests;
using Newtonsoft.Json;
using RSG;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Common.Services.Base
{
	public class BaseWebService : MonoBehaviour
	{
		/// <summary>
		/// Read by each SendCoroutine when it starts running, not when the request is built, so a
		/// header change reaches requests still waiting in the queue.
		/// </summary>
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		private CoroutineQueue coroutineQueue;

		public int ActiveCoroutines => coroutineQueue.ActiveCoroutines;

		protected void InitQueue(int queueSize)
		{
			// The queue starts coroutines through this MonoBehaviour, so queued requests belong to
			// its lifetime.
			coroutineQueue = new CoroutineQueue(queueSize, StartCoroutine);
		}

		protected void AddHeader(string key, string value)
		{
			// Removing first lets a key be replaced, since Dictionary.Add throws on a duplicate
			// key.
			if (headers.ContainsKey(key))
			{
				headers.Remove(key);
			}
			headers.Add(key, value);
		}

		protected void RemoveHeader(string key)
		{
			if (headers.ContainsKey(key))
			{
				headers.Remove(key);
			}
		}

		public void ClearQueue()
		{
			coroutineQueue.Clear();
		}

		protected IPromise<T> Get<T>(string url)
		{
			var promise = new Promise<T>();
			var request = UnityWebRequest.Get(url);
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise Get(string url)
		{
			var promise = new Promise();
			var request = UnityWebRequest.Get(url);
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise<T> Post<T>(string url, object obj)
		{
			var promise = new Promise<T>();
			// The object goes out as form fields, not JSON; see GetDataAsWWWForm.
			var request = UnityWebRequest.Post(url, GetDataAsWWWForm(obj));
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise Post(string url, object obj)
		{
			var promise = new Promise();
			var request = UnityWebRequest.Post(url, GetDataAsWWWForm(obj));
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise<T> Put<T>(string url, object obj)
		{
			var promise = new Promise<T>();
			var request = UnityWebRequest.Put(url, JsonConvert.SerializeObject(obj));
			request.SetRequestHeader(AppStrings.CONTENT_TYPE_HEADER_KEY, AppStrings.CONTENT_TYPE_JSON);
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise Put(string url, object obj)
		{
			var promise = new Promise();
			var request = UnityWebRequest.Put(url, JsonConvert.SerializeObject(obj));
			request.SetRequestHeader(AppStrings.CONTENT_TYPE_HEADER_KEY, AppStrings.CONTENT_TYPE_JSON);
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise PostJSON(string url, object obj)
		{
			var promise = new Promise();
			// Put is used only to get a raw UTF-8 body upload; the verb is switched to POST below
			// so the body stays JSON.
			var request = UnityWebRequest.Put(url, JsonConvert.SerializeObject(obj));
			request.SetRequestHeader(AppStrings.CONTENT_TYPE_HEADER_KEY, AppStrings.CONTENT_TYPE_JSON);
			request.method = UnityWebRequest.kHttpVerbPOST;
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise<T> PostJSON<T>(string url, object obj)
		{
			var promise = new Promise<T>();
			var request = UnityWebRequest.Put(url, JsonConvert.SerializeObject(obj));
			request.SetRequestHeader(AppStrings.CONTENT_TYPE_HEADER_KEY, AppStrings.CONTENT_TYPE_JSON);
			request.method = UnityWebRequest.kHttpVerbPOST;
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		protected IPromise<UserProfileModel> PutUpdateAvatar(string url, UpdateUserProfileAvatarRequest req)
		{
			var promise = new Promise<UserProfileModel>();
			var formData = GetDataAsWWWForm(req);
			// The image bytes join the other fields as one multipart form part.
			formData.AddBinaryData("avatar", req.AvatarRaw, "avatar.jpg", "image/jpeg");

			var request = UnityWebRequest.Post(url, formData);
			// Built with Post to get multipart encoding, then sent with the PUT verb.
			request.method = "PUT";
			coroutineQueue.Run(SendCoroutine(request, promise));
			return promise;
		}

		private IEnumerator SendCoroutine<T>(UnityWebRequest request, IPendingPromise<T> promise)
		{
			foreach (var cachedHeader in headers)
			{
				request.SetRequestHeader(cachedHeader.Key, cachedHeader.Value);
			}
			yield return request.SendWebRequest();
			LogRequestResult(request);
			if (HandleRequestError(request, promise.Reject))
			{
				yield break;
			}
			// This literal is stripped from the body before it is parsed as JSON.
			var json = request.downloadHandler.text.Replace("<meta charset=utf-8>", string.Empty);
			try
			{
				promise.Resolve(JsonConvert.DeserializeObject<T>(json));
			}
			catch (Exception ex)
			{
				// A body that cannot be parsed as T rejects the promise instead of escaping the
				// coroutine.
				promise.Reject(ex);
			}
		}

		private IEnumerator SendCoroutine(UnityWebRequest request, IPendingPromise promise)
		{
			foreach (var cachedHeader in headers)
			{
				request.SetRequestHeader(cachedHeader.Key, cachedHeader.Value);
			}
			yield return request.SendWebRequest();
			LogRequestResult(request);
			if (HandleRequestError(request, promise.Reject))
			{
				yield break;
			}
			promise.Resolve();
		}
		
		/// <summary>
		/// Rejects through rejectAction when the request failed, and tells whether it did.
		/// </summary>
		private bool HandleRequestError(UnityWebRequest request, Action<Exception> rejectAction)
		{
			// Checks run in this order, so a network error wins over any status code: 401 to 403
			// give TokenException, 400, 404 and 500 give BadRequestException, 502 a fixed message,
			// any other HTTP error a plain Exception with the body. For example, 503 reaches the
			// isHttpError branch.
			if (request.isNetworkError)
			{
				rejectAction(new Exception(request.downloadHandler.text));
			}
			else if (request.responseCode >= 401 && request.responseCode <= 403)
			{
				rejectAction(new TokenException(request.downloadHandler.text));
			}
			else if (request.responseCode == 400 || request.responseCode == 404 || request.responseCode == 500)
			{
				rejectAction(new BadRequestException(request.downloadHandler.text));
			}
			else if (request.responseCode == 502)
			{
				rejectAction(new Exception("Sorry. Server is unavailable now. Please try again later"));
			}
			else if (request.isHttpError)
			{
				rejectAction(new Exception(request.downloadHandler.text));
			}
			else
			{
				// Returning false tells the caller to go on and resolve the promise.
				return false;
			}
			return true;
		}

		private WWWForm GetDataAsWWWForm(object obj)
		{
			var form = new WWWForm();
			if (obj != null)
			{
				var jsonForm = JsonConvert.SerializeObject(obj);
				// The object must serialize to a flat JSON object: a nested object or array value
				// makes this call throw inside the Post method itself, before any promise exists.
				var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonForm);
				foreach (var item in data)
				{
					// A null property goes out as an empty field, since AddField throws on null.
					form.AddField(item.Key, item.Value ?? string.Empty);
				}
			}

			return form;
		}

		private void LogRequestResult(UnityWebRequest request)
		{
			// Each finished request publishes one line: verb, URL and status code. For network or
			// HTTP errors, the response body follows on an indented new line.
			MessageBroker.Default.Publish(new LogToFileMessage(string.Format(
				"{0} {1} status-{2} {3}",
				request.method,
				request.url,
				request.responseCode,
				(request.isNetworkError || request.isHttpError) ? "\n\t\tError: " + request.downloadHandler.text : string.Empty)
			));
		}
	}
}
