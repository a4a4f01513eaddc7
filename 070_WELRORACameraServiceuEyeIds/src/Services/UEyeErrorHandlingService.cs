/*
 * Runs a uEye SDK call, logs its outcome and hands the same Status back to the caller. Each public
 * CheckStatus overload invokes the delegate it is given, then passes three things to the private
 * CheckStatus: the result, the delegate's MethodInfo, and its input arguments as strings. Out
 * values are never recorded. The private CheckStatus logs failures as errors, and logs successes
 * only when asked to. Its messages come from GenerateMessage, which also includes the camera id
 * set through Initialize or SetCameraId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using uEye;
using uEye.Defines;
using WELRORA.NuGet.MainLogger.Services;
namespace WELRORA.CameraService.uEyeIds.Services;
internal class UEyeErrorHandlingService : IUEyeErrorHandlingService
{
    /// <summary>
    /// Every logging path dereferences this with the null-forgiving operator, so Initialize must
    /// run before any CheckStatus call.
    /// </summary>
    private IMainLoggerInterceptor? _logger;

    /// <summary>
    /// Included in every log line; Initialize resets it and SetCameraId replaces it.
    /// </summary>
    private string? _cameraId;

    public void Initialize(IMainLoggerInterceptor logger)
    {
        _logger   = logger;
        _cameraId = "";
    }

    public void SetCameraId(string cameraId)
    {
        _cameraId = cameraId;
    }

    #region Func
    public Status CheckStatus(Func<Status> function)
    {
        // No argument values are recorded, so the message carries no parenthesised list.
        return CheckStatus(function.Invoke(), function.Method, new());
    }

    public Status CheckStatus<T>(Func<T, Status> function, T parameter)
    {
        // The argument is turned into a string only after the call has already run; a null
        // argument makes ToString throw, so the status is then neither logged nor returned.
        return CheckStatus(function.Invoke(parameter), function.Method, new() { parameter!.ToString()! });
    }

    public Status CheckStatus<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Status> function, T1 parameter1, T2 parameter2, T3 parameter3, T4 parameter4)
    {
        return CheckStatus(function.Invoke(parameter1, parameter2, parameter3, parameter4), function.Method, new() { parameter1!.ToString()!, parameter2!.ToString()!, parameter3!.ToString()!, parameter4!.ToString()! });
    }
    #endregion

    #region FuncWithRef

    public Status CheckStatus<T1, T2, T3>(Func<T1, T2, T3, Status> function, T1 parameter1, T2 parameter2, T3 parameter3)
    {
        return CheckStatus(function.Invoke(parameter1, parameter2, parameter3), function.Method, new() { parameter1!.ToString()!, parameter2!.ToString()!, parameter3!.ToString()! });
    }

    public Status CheckStatus<T1, T2, T3>(IUEyeErrorHandlingService.FuncWithRef3<T1, T2, T3> function, T1 parameter1, T2 parameter2, ref T3 parameter3)
    {
        // C# evaluates arguments left to right, so parameter3 is logged with the value the call
        // left in it, not the value passed in.
        return CheckStatus(function.Invoke(parameter1, parameter2, ref parameter3), function.Method, new() { parameter1!.ToString()!, parameter2!.ToString()!, parameter3!.ToString()! });
    }

    #endregion

    #region FuncOut

    public Status CheckStatus<T>(IUEyeErrorHandlingService.FuncOut1<T> function, out T functionParameter)
    {
        // The filled-in out values are not logged, only the status.
        return CheckStatus(function.Invoke(out functionParameter), function.Method, new());
    }

    public Status CheckStatus<T1, T2, T3, T4>(IUEyeErrorHandlingService.FuncOut4<T1, T2, T3, T4> function, out T1 outVal1, out T2 outVal2, out T3 outVal3, out T4 outVal4)
    {
        return CheckStatus(function.Invoke(out outVal1, out outVal2, out outVal3, out outVal4), function.Method, new());
    }

    public Status CheckStatus<T1, T2, T3, T4, T5, T6>(IUEyeErrorHandlingService.FuncOut6<T1, T2, T3, T4, T5, T6> function, out T1 outVal1, out T2 outVal2, out T3 outVal3, out T4 outVal4, out T5 outVar5, out T6 outVar6)
    {
        return CheckStatus(function.Invoke(out outVal1, out outVal2, out outVal3, out outVal4, out outVar5, out outVar6), function.Method, new());
    }

    public Status CheckStatus<TParam, TOutVal>(IUEyeErrorHandlingService.FuncIn1Out1<TParam, TOutVal> function, TParam parameter, out TOutVal functionParameter)
    {
        // Only the input value is recorded; the out value stays out of the message.
        return CheckStatus(function.Invoke(parameter, out functionParameter), function.Method, new() { parameter!.ToString()! });
    }

    public Status CheckStatus<T1, T2>(Func<T1, T2, Status> function, T1 parameter1, T2 parameter2)
    {
        return CheckStatus(function.Invoke(parameter1, parameter2), function.Method, new() { parameter1!.ToString()!, parameter2!.ToString()! });
    }

    public Status CheckStatus<T1, T2, T3, T4>(IUEyeErrorHandlingService.FuncIn1Out3<T1, T2, T3, T4> function, T1 parameter1, out T2 parameter2, out T3 parameter3, out T4 parameter4)
    {
        return CheckStatus(function.Invoke(parameter1, out parameter2, out parameter3, out parameter4), function.Method, new() { parameter1!.ToString()! });
    }
    #endregion

    #region FuncWithOptionalReporting

    public Status CheckStatusAndReportSuccess<T>(Func<T, Status> function, T parameter)
    {
        // Passing true makes a SUCCESS result get logged as Information as well, not only
        // failures.
        return CheckStatus(function.Invoke(parameter), function.Method, new() { parameter!.ToString()! }, true);
    }

    public Status CheckStatusAndReportSuccess<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Status> function, T1 parameter1, T2 parameter2, T3 parameter3, T4 parameter4)
    {
        return CheckStatus(function.Invoke(parameter1, parameter2, parameter3, parameter4), function.Method, new() { parameter1!.ToString()!, parameter2!.ToString()!, parameter3!.ToString()!, parameter4!.ToString()! }, true);
    }
    #endregion

    /// <summary>
    /// Builds one log line: time to the millisecond, managed thread id, camera id, declaring type
    /// and method name, the optional argument list, then the status.
    /// </summary>
    private string GenerateMessage(Status status, MethodInfo methodInfo, List<string>? parameterValues)
    {
        var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
        var parameters = string.Empty;
        var paramInfos = methodInfo.GetParameters();

        if (parameterValues != null && parameterValues.Any())
        {
            parameters += "(";

            for (var i = 0; i < parameterValues.Count; i++)
            {
                // Values are matched to the method's parameters by position, so a list longer than
                // the parameter list makes the indexing throw.
                parameters += paramInfos[i].Name + "=" + parameterValues[i] + ", ";
            }

            // Drops the trailing separator; for example, parameters x and y with values 1 and 2
            // give "(x=1, y=2)".
            parameters = parameters.Substring(0, parameters.Length - 2);
            parameters += ")";
        }
        return timestamp + "    " + Thread.CurrentThread.ManagedThreadId + " Camera '" + _cameraId + "' " + methodInfo.DeclaringType + "." + methodInfo.Name + parameters + " -> '" + status + "'";
    }

    private Status CheckStatus(Status status, MethodInfo methodInfo, List<string>? parameterValues, bool reportSuccess = false)
    {
        // Without reportSuccess a SUCCESS result is silent; any other status is always logged as
        // an error.
        if (reportSuccess && status == Status.SUCCESS)
        {
            _logger!.Logger.Information(GenerateMessage(status, methodInfo, parameterValues));
        }
        else if (status != Status.SUCCESS)
        {
            _logger!.Logger.Error(GenerateMessage(status, methodInfo, parameterValues));
        }

        // The status is returned unchanged, so callers can still branch on the SDK result.
        return status;
    }
}
