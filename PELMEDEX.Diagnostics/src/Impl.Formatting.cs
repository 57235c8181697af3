using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;

internal sealed partial class Impl
{
	/// <summary>
	/// Builds the top exception, at most three inner exceptions and the current call stack into one
	/// text block.
	/// </summary>
	internal static string GetExceptionMessage(Exception exception)
	{
		StringBuilder sb = new StringBuilder();

		AppendExceptionDescription(sb, exception, "Top Exception");
		Exception localException = exception.InnerException;
		int localExceptionCount = 1;
		// The top exception counts as level one, so the loop adds at most three inner exceptions;
		// deeper ones are dropped without notice.
		const int MAX_INNER_EXCEPTION_LEVELS = 4;

		// append the descriptions of the inner exceptions
		while (localExceptionCount < MAX_INNER_EXCEPTION_LEVELS &&
			   localException != null)
		{
			AppendExceptionDescription(sb, localException, "Inner Exception " + localExceptionCount.ToString());
			localException = localException.InnerException;
			localExceptionCount++;
		}

		// Exclude the last 2 frames
		// (1) GetExceptionMessage
		// (1) GetExceptionMessage's parent
		const int EXCLUDED_FRAMES_AT_END = 2;
		// Skipping two frames drops this method and its caller; passing true captures file and
		// line data where symbols exist.
		StackTrace trace = new StackTrace(EXCLUDED_FRAMES_AT_END, true);
		// FrameCount - 1 is the last valid index, so every captured frame is written.
		sb.AppendFormat("{0}{0}StackTrace:{1}", Environment.NewLine, StackTraceToString(trace, 0, trace.FrameCount - 1));

		return sb.ToString();
	}

	internal static void AppendExceptionDescription(StringBuilder p_sb, Exception exception, string exceptionID)
	{
		p_sb.AppendFormat("{3}{4}{3}Type={0}{3}Source={1}{3}Message={2}{3}",
               exception.GetType().ToString(),
               exception.Source,
               exception.Message,
			   Environment.NewLine,
			   exceptionID);

		// The stack trace is null for an exception that was created but never thrown, so that
		// section is left out.
		if (exception.StackTrace != null && exception.StackTrace.Length > 0)
			p_sb.AppendFormat("StackTrace:{0}{1}{0}", Environment.NewLine, exception.StackTrace);
	}

	/// <summary>
	/// Both indices are inclusive, so an end index one below the start writes only the trailing
	/// line break.
	/// </summary>
	internal static string StackTraceToString(StackTrace p_Trace, int p_StartFrameIdx, int p_EndFrameIdx)
	{
		StringBuilder sb = new StringBuilder(512);

		for (int i = p_StartFrameIdx; i <= p_EndFrameIdx; i++)
		{
			StackFrame sf = p_Trace.GetFrame(i);
			MethodBase mb = sf.GetMethod();

			sb.Append("\r\n    at ");
			// ReflectedType can be null for a global or dynamic method, which then prints as
			// ".Name(".
			if (mb.ReflectedType == null)
				sb.Append(string.Empty);
			else
				sb.Append(mb.ReflectedType.Name);
			sb.Append(".");
			if (mb.Name == null)
				sb.Append(string.Empty);
			else
				sb.Append(mb.Name);
			sb.Append("(");

			ParameterInfo[] lParamInfos = mb.GetParameters();
			for (int j = 0; j < lParamInfos.Length; j++)
			{
				ParameterInfo lParamInfo = lParamInfos[j];
				if (j > 0)
					sb.Append(", ");
				sb.Append(lParamInfo.ParameterType.Name);
				sb.Append(" ");
				sb.Append(lParamInfo.Name);
			}
			sb.Append(")  ");
			// GetFileName gives null without symbols, and appending null adds nothing.
			sb.Append(sf.GetFileName());

			int iLineNumber = sf.GetFileLineNumber();
			// Zero means the line is unknown, so the parenthesised number is left out.
			if (iLineNumber > 0)
			{
				sb.Append("(");
				sb.Append(iLineNumber.ToString());
				sb.Append(")");
			}
		}
		sb.Append("\r\n");

		return sb.ToString();
	}

	/// <summary>
	/// Returns null for a null frame or a frame with no method, otherwise "Type.Method" or just the
	/// method name.
	/// </summary>
	internal static string GetTraceFunctionNameFromStackFrame(StackFrame stackLocation)
	{
		if (stackLocation == null) return null;
        MethodBase methodInfo = stackLocation.GetMethod();
		if (methodInfo == null) return null;
		
		// Get the containing type name and method name as strings
        Type type = methodInfo.DeclaringType;
        string str_MethodName = methodInfo.Name;
        string str_TypeName = type != null ? type.Name : null;

        // Determine if the containing generic type is the C# Compiler's generated type
		//  We use this to determine if the method name is a stub instead of the real thing
        bool containingGenericTypeIsCsCompilerType = type != null ? type.Name[0] == '<' : false;
        // Is the method a stub?
		bool trimmedMethodIsStub = str_MethodName[0] == '<';

		// If the method appeared to be a stub for the generated containing type, we need to 
		//  get the real name of the method
        if (trimmedMethodIsStub)
        {
            // For a name such as "<Run>b__0" this keeps "Run"; without a closing '>' the name is
            // left unchanged.
            int closingArrowIndex = str_MethodName.IndexOf('>', 1);
            if (closingArrowIndex != -1)
            {
                str_MethodName = str_MethodName.Substring(1, closingArrowIndex - 1);
            }
        }

		// If the containing generic type is the C# Compiler's generated type, get the real
		//  containing type name
        if (containingGenericTypeIsCsCompilerType && methodInfo.DeclaringType.DeclaringType != null)
        {
            // A generated type nested in a user type reports the outer type's name instead.
            str_TypeName = methodInfo.DeclaringType.DeclaringType.Name;
        }

		// Return the method name
		if (str_TypeName == null) return str_MethodName;

		return str_TypeName + "." + str_MethodName;
	}
}
