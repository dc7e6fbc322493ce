/*
 * Runs named Parse cloud functions and hands their results to callers on Unity's main thread.
 * Every addTransaction overload starts ParseCloud.CallFunctionAsync with the requested result
 * type. When the task finishes, it queues a closure through SceneLoom.Loom that asks handleErrors
 * for a ParseException and then invokes the typed callback. The overloads differ only in result
 * type and in the placeholder passed on failure: null, an empty string, false or -1. One instance
 * is exposed through the static instance property.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;


public class TransactionManager : MonoBehaviour {

	/// <summary>
	/// Assigned in Start, so it stays null until a manager has started.
	/// </summary>
	public static TransactionManager instance{ get; private set;} // singleton

    public delegate void VoidCallNoParametersBack(ParseException error);
    /// <summary>
    /// requestParameters defaults to null, so overloads can call it with or without the dictionary
    /// they sent.
    /// </summary>
    public delegate void VoidCallBack(ParseException error, Dictionary<string, object> requestParameters = null);
    public delegate void BoolCallBack(bool result, ParseException error);
    public delegate void StringCallBack(string result, ParseException error);
    public delegate void ListCallBack(List<object> result, ParseException error);
	public delegate void CallBack(ParseObject result, ParseException error);
    public delegate void IntCallBack(int result, ParseException error);
    public delegate void IntCallBackWithParameters(int result, ParseException error, Dictionary<string, object> requestParameters = null);
    public delegate void GenericCallBack<T> ( T result, ParseException error);

	// Use this for initialization
	 void Start () {
		// A manager whose property already points at another instance destroys its own GameObject.
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		
		instance = this;

	}

    /// <summary>
    /// On failure the callback gets null and the exception; on success it gets the returned
    /// ParseObject and null.
    /// </summary>
    public void addTransaction(string functionName, Dictionary<string, object> parameters, CallBack callbackFunction)
	{
		ParseCloud.CallFunctionAsync<ParseObject>(functionName, parameters).ContinueWith(task =>
		                                      {
			// The continuation is not guaranteed to run on Unity's main thread, so the handling is
			// queued onto it, letting callbacks use Unity objects.
			SceneLoom.Loom.QueueOnMainThread(() =>
                                                              {
				// A non-null result from handleErrors is treated as failure, and task.Result is
				// then never read.
				ParseException newEx = task.handleErrors(functionName);
				if (newEx != null)
					callbackFunction(null, newEx);
				    else 
				    callbackFunction(task.Result, null);

			});
		});
	}

    public void addTransaction(string functionName, Dictionary<string, object> parameters, StringCallBack callbackFunction)
    {
        ParseCloud.CallFunctionAsync<string>(functionName, parameters).ContinueWith(task =>
                                              {
            SceneLoom.Loom.QueueOnMainThread(() =>
                                                      {
                ParseException newEx = task.handleErrors(functionName);
                // Failure yields an empty string, not null.
                if (newEx != null)
                    callbackFunction(string.Empty, newEx);
                else
                    callbackFunction(task.Result, null);

            });
        });
    }

    public void addTransaction(string functionName, Dictionary<string, object> parameters, ListCallBack callbackFunction)
    {
        ParseCloud.CallFunctionAsync<List<object>>(functionName, parameters).ContinueWith(task =>
                                              {
            SceneLoom.Loom.QueueOnMainThread(() =>
                                                      {
                ParseException newEx = task.handleErrors(functionName);
                if (newEx != null)
                    callbackFunction(null, newEx);
                else
                    callbackFunction(task.Result, null);

            });
        });
    }

	public void addTransaction(string functionName, Dictionary<string, object> parameters, BoolCallBack callbackFunction)
	{
		ParseCloud.CallFunctionAsync<bool>(functionName, parameters).ContinueWith(task =>
		                                              {
			SceneLoom.Loom.QueueOnMainThread(() =>
			                                          {
				ParseException newEx = task.handleErrors(functionName);
				// Failure passes false, which matches a genuine false result, so callers must
				// check the error to tell them apart.
				if (newEx != null)
			        callbackFunction(false, newEx);
				else 
				    callbackFunction(task.Result, null);

			});
		});
	}

    public void addTransaction(string functionName, Dictionary<string, object> parameters, IntCallBack callbackFunction)
    {
        ParseCloud.CallFunctionAsync<int>(functionName, parameters).ContinueWith(task =>
                                              {
            SceneLoom.Loom.QueueOnMainThread(() =>
                                                      {
                ParseException newEx = task.handleErrors(functionName);
                // Failure passes -1 as the result.
                if (newEx != null)
                    callbackFunction(-1, newEx);
                else
                    callbackFunction(task.Result, null);

            });
        });
    }

    /// <summary>
    /// Failure always passes the request dictionary back, whatever returnRequestParameters says. On
    /// success it is passed only when the flag is true; with the flag false, a result of 5 gives
    /// callback(5, null) with requestParameters null.
    /// </summary>
    public void addTransaction(string functionName, Dictionary<string, object> parameters, IntCallBackWithParameters callbackFunction, bool returnRequestParameters = false)
    {
        ParseCloud.CallFunctionAsync<int>(functionName, parameters).ContinueWith(task =>
                                              {
            SceneLoom.Loom.QueueOnMainThread(() =>
                                                      {
                ParseException newEx = task.handleErrors(functionName);
                if (newEx != null)
                    callbackFunction(-1, newEx, parameters);
                else if (returnRequestParameters)
                    callbackFunction(task.Result, newEx, parameters);
                else
                    callbackFunction(task.Result, newEx);

            });
        });
    }

    /// <summary>
    /// The returned object is discarded: the callback learns only the error, null on success, plus
    /// the sent dictionary when returnRequestParameters is true, on failure as well as success.
    /// </summary>
    public void addTransaction(string functionName, Dictionary<string, object> parameters, VoidCallBack callbackFunction, bool returnRequestParameters = false)
    {
		ParseCloud.CallFunctionAsync<ParseObject>(functionName, parameters).ContinueWith(task =>
		{
			SceneLoom.Loom.QueueOnMainThread(() =>
			{
                ParseException newEx = task.handleErrors(functionName);
                if (returnRequestParameters)
                    callbackFunction(newEx, parameters);
                else
                    callbackFunction(newEx);

			});
		});
    }

    /// <summary>
    /// Same as above, but the callback receives only the error.
    /// </summary>
    public void addTransaction(string functionName, Dictionary<string, object> parameters, VoidCallNoParametersBack callbackFunction)
    {
        ParseCloud.CallFunctionAsync<ParseObject>(functionName, parameters).ContinueWith(task =>
                                              {
            SceneLoom.Loom.QueueOnMainThread(() =>
                                                      {
                ParseException newEx = task.handleErrors(functionName);
                callbackFunction(newEx);

            });
        });
    }

    /// <summary>
    /// No callback is given, so the outcome is handled only by whatever handleErrors does with the
    /// finished task.
    /// </summary>
    public void addTransaction(string functionName, Dictionary<string, object> parameters)
    {
        ParseCloud.CallFunctionAsync<ParseObject>(functionName, parameters).ContinueWith(task =>
                                              {
            SceneLoom.Loom.QueueOnMainThread(() =>
                                                      {
                ParseException newEx = task.handleErrors(functionName);

            });
        });
    }

}
