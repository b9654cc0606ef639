/*
 * Reflection helpers that work on any object by member name. Property copying matches members by
 * name and type. Deep copies are JSON round trips, optionally checked by serializing again.
 * Methods, events, properties and fields are looked up at runtime and called or read, walking up
 * base classes where private members must be found. Most Try methods log failures through Tracer
 * and return false instead of throwing. The Invoke wrappers turn a false result into an exception,
 * and the timeout variants run the call on a long-running task and wait for it.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    public static class ObjectExtensions
    {
        /// <summary>
        /// The object as JSON through the AnyObjectJson settings (JsonHelpers.SerializeAnyObject).
        /// </summary>
        public static String SerializeAnyObject(this Object value) => JsonHelpers.SerializeAnyObject(value);

        /// <summary>
        /// Copies each readable public instance property onto the writable public instance property
        /// of the same name on the target. Values are copied only when the two property types are
        /// exactly equal. Otherwise, if convertToString is set and the target property is a String,
        /// the source value's ToString() is stored, or null for a null value. Unmatched or
        /// mismatched properties are skipped, and a null source or target does nothing.
        /// </summary>
        public static void CopyPublicPropertiesTo(this Object source, Object target, Boolean convertToString = true)
        {
            PropertyInfo targetProperty = null;

            if (source is null || target is null)
            {
                return;
            }

            var sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.CanRead);
            var targetProperties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.CanWrite);

            foreach (var sourceProperty in sourceProperties)
            {
                // A missing match gives a null targetPropertyDataType, which never equals a real
                // PropertyType, so the first branch is skipped. The ?. in the else branch keeps
                // the String check from dereferencing null.
                targetProperty = targetProperties.FirstOrDefault(x => x.Name == sourceProperty.Name);

                var targetPropertyDataType = targetProperty?.PropertyType;

                if (targetPropertyDataType == sourceProperty.PropertyType)
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
                }
                else if (convertToString)
                {
                    if (typeof(String) == targetProperty?.PropertyType)
                    {
                        targetProperty.SetValue(target, sourceProperty.GetValue(source, null)?.ToString(), null);
                    }
                }
            }
        }

        /// <summary>
        /// Copies by serializing to JSON and deserializing as T, so only what JsonHelpers
        /// serializes survives the copy. A null source returns default(T) without serializing.
        /// </summary>
        public static T CreateDeepCopy<T>(this T source, Boolean verify = true)
        {
            if (source is null)
            {
                return default(T);
            }

            var sourceJsonString = JsonHelpers.SerializeObject(source);

            T result = JsonHelpers.DeserializeObject<T>(sourceJsonString);

            // Verification serializes the copy again and compares the two JSON strings ordinally.
            // Any difference after the round trip throws InvalidOperationException rather than
            // returning a partial copy.
            if (verify)
            {
                var resultJsonString = JsonHelpers.SerializeObject(result);

                if (!resultJsonString.Equals(sourceJsonString, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("Verification of deep copy failed");
                }
            }

            return result;
        }

        /// <summary>
        /// Throwing wrapper: any false from TryInvokeMethod (method not found, null instance, or a
        /// logged exception) becomes a plain Exception naming the method.
        /// </summary>
        public static Object InvokeMethod(this Object instance, String methodName, params Object[] parameters)
        {
            if (!TryInvokeMethod(instance, methodName, out Object result, parameters))
            {
                throw new Exception("Failed to invoke method '" + methodName + "'");
            }

            return result;
        }

        public static Boolean TryInvokeMethod(this Object instance, String methodName, params Object[] parameters)
            => TryInvokeMethod(instance, methodName, out Object _, parameters);

        public static Boolean TryInvokeMethod<T>(this Object instance, String methodName, out T result, params Object[] parameters)
        {
            result = default(T);

            // The method is chosen by name and argument count only. A null instance yields a null
            // method, so the call returns false instead of throwing.
            var method = instance?.GetType().GetMethodInfo(methodName, parameters.Length);

            if (null == method)
            {
                return false;
            }

            try
            {
                // An exception from the invoked method or from the cast to T is caught and logged,
                // and result stays default(T).
                result = (T)method.Invoke(instance, parameters);

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to invoke '" + methodName + "'");
                return false;
            }
        }

        /// <summary>
        /// True only when the call succeeds and the method returned true. A failed call or a false
        /// result both give false.
        /// </summary>
        public static Boolean TryInvokeBooleanMethod(this Object instance, String methodName, params Object[] parameters)
            => TryInvokeMethod(instance, methodName, out Boolean result, parameters) && result;

        public static Object InvokeMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters)
        {
            if (!TryInvokeMethodWithTimeout(instance, methodName, timeout, out Object result, parameters))
            {
                throw new Exception("Failed to invoke method '" + methodName + "'");
            }

            return result;
        }

        public static Boolean TryInvokeMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters)
            => TryInvokeMethodWithTimeout(instance, methodName, timeout, out Object _, parameters);

        /// <summary>
        /// Unlike TryInvokeMethod, a null instance or methodName throws ArgumentNullException here.
        /// The call runs on a LongRunning task, and this thread waits at most timeout milliseconds
        /// for it.
        /// </summary>
        public static Boolean TryInvokeMethodWithTimeout<T>(this Object instance, String methodName, Int32 timeout, out T result, params Object[] parameters)
        {
            CheckNullArgument(instance, nameof(instance));
            CheckNullArgument(methodName, nameof(methodName));
            result = default(T);

            var method = instance?.GetType().GetMethodInfo(methodName, parameters.Length);

            if (null == method)
            {
                return false;
            }

            var invokeResult = default(T);
            var success = true;

            // invokeResult and success are captured by the lambda and written on the task's
            // thread. They are read here only after Wait returns.
            var finished = Helpers.StartNewTask(() =>
            {
                try
                {
                    invokeResult = (T)method.Invoke(instance, parameters);
                }
                catch (Exception exception)
                {
                    Tracer.Error(exception, "Failed to invoke '" + methodName + "'");
                    success = false;
                }
            }, TaskCreationOptions.LongRunning)
            .Wait(timeout);

            // A failure is checked before the timeout, so a call that threw within the wait
            // reports the exception, not a timeout.
            if (!success)
            {
                return false;
            }

            // On timeout the task is not stopped. Wait only stops waiting, so the method may still
            // be running after false is returned.
            if (!finished)
            {
                Tracer.Error($"'{methodName}' timed out after {timeout} ms");
                return false;
            }

            result = invokeResult;
            return success;
        }

        /// <summary>
        /// True only when the call finishes within the timeout and returns true.
        /// </summary>
        public static Boolean TryInvokeBooleanMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters)
            => TryInvokeMethodWithTimeout(instance, methodName, timeout, out Boolean result, parameters) && result;

        public static Boolean InvokeEvent<T>(this Object instance, String eventName, T eventArgs) where T : System.EventArgs
            => TryInvokeEvent(instance, false, eventName, eventArgs);

        public static Boolean InvokeEventAsync<T>(this Object instance, String eventName, T eventArgs) where T : System.EventArgs
            => TryInvokeEvent(instance, true, eventName, eventArgs);

        /// <summary>
        /// Reads the delegate stored in the event's backing field and calls each subscriber with
        /// (instance, eventArgs) as sender and arguments. Returns true when a delegate was found,
        /// even if it has no handlers beyond the one stored. Returns false, with a warning logged,
        /// when no field or a null delegate is found.
        /// </summary>
        private static Boolean TryInvokeEvent<T>(this Object instance, Boolean runAsync, String eventName, T eventArgs) where T : System.EventArgs
        {
            try
            {
                var type = instance?.GetType();
                var field = GetFieldInfo(type, eventName);
                // A field that holds no subscribers is null. A field that is not a delegate fails
                // the as-cast. Both lead to the warning branch.
                var value = field?.GetValue(instance) as MulticastDelegate;
                if (value is not null)
                {
                    foreach (var @delegate in value.GetInvocationList())
                    {
                        if (runAsync)
                        {
                            // In async mode each handler runs on its own LongRunning task that is
                            // not awaited. The method returns true once all are started, and
                            // exceptions thrown by those handlers do not reach the catch below.
                            Helpers.StartNewTask(() =>
                            {
                                return @delegate.Method.Invoke(@delegate.Target, [instance, eventArgs]);
                            }, TaskCreationOptions.LongRunning);
                        }
                        else
                        {
                            // In sync mode handlers run in invocation-list order. An exception in
                            // one handler stops the remaining ones and makes the method return
                            // false.
                            @delegate.Method.Invoke(@delegate.Target, [instance, eventArgs]);
                        }
                    }
                    return true;
                }
                else
                {
                    Tracer.Warning($"InvokeEvent: Failed to invoke '{eventName}' delegate: No field of type {type?.FullName} found");
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $"InvokeEvent: Failed to invoke '{eventName}'");
            }
            return false;

            // Inline method to search for a field, including private fields in parent classes
            static FieldInfo GetFieldInfo(Type type, String eventName)
            {
                // Walks from the runtime type up through each base type, because private fields
                // declared in a base class are not found by GetField on a derived type.
                while (type is not null)
                {
                    // Look for a standard delegate, BindingFlags are fairly arbitrary, but seem to work for most events
                    var fieldInfo = type.GetField(eventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.FlattenHierarchy);
                    if (fieldInfo != null)
                    {
                        // A field named exactly like the event is accepted only if its type is a
                        // delegate type. Otherwise the search continues with the prefixed name.
                        if (fieldInfo.FieldType.IsSubclassOf(typeof(MulticastDelegate)) ||
                            typeof(MulticastDelegate) == fieldInfo.FieldType)
                        {
                            return fieldInfo;
                        }
                    }

                    // Look for custom event field with an added 'EventHandler' prefix and check again
                    fieldInfo = type.GetField("EventHandler" + eventName.ToUpperSafe(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.FlattenHierarchy);
                    // The prefixed field is returned without a delegate-type check. A non-delegate
                    // value is then turned into null by the as-cast in the caller.
                    if (fieldInfo != null)
                    {
                        return fieldInfo;
                    }

                    // Prep whileloop for next iteration and search in next base class
                    type = type.BaseType;
                }

                return null;
            }
        }

        public static Boolean TryGetPropertyValue<T>(this Object instance, String propertyName, out T propertyValue)
        {
            propertyValue = default(T);
            // Succeeds only if the property exists, its value is a T, and the value is non-null. A
            // property holding null therefore gives false, even though the untyped overload
            // returns true for it.
            return instance.TryGetPropertyValue(propertyName, out Object value) && value is T t && (propertyValue = t) is not null;
        }

        public static Boolean TryGetPropertyValue(this Object instance, String propertyName, out Object propertyValue)
        {
            propertyValue = null;

            try
            {
                // Only properties with a getter count, so a write-only property is treated as not
                // found.
                if (!TryGetPropertyInfo(instance, propertyName, x => x?.GetMethod, out var propertyInfo))
                {
                    return false;
                }

                propertyValue = propertyInfo.GetValue(instance);

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to get value of property '" + propertyName + "'");
                return false;
            }
        }

        public static Boolean SetPropertyValue(this Object instance, String propertyName, Object propertyValue)
        {
            try
            {
                // Only properties with a setter count. A wrong value type makes SetValue throw,
                // which is logged and returns false.
                if (!TryGetPropertyInfo(instance, propertyName, x => x?.SetMethod, out var propertyInfo))
                {
                    return false;
                }

                propertyInfo.SetValue(instance, propertyValue);

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to set value of property '" + propertyName + "'");
                return false;
            }
        }

        /// <summary>
        /// Finds a property on the runtime type or any base type, accepting the first whose
        /// accessor chosen by checkMethod exists. A null instance, a null or empty name, or a null
        /// selector throws from the argument checks. These checks sit inside the callers' try
        /// blocks, so the callers catch and log them.
        /// </summary>
        private static Boolean TryGetPropertyInfo(this Object instance, String propertyName, Func<PropertyInfo, MethodInfo> checkMethod, out PropertyInfo propertyInfo)
        {
            CheckNullArgument(instance, nameof(instance));
            propertyName.CheckNullOrEmptyArgument(nameof(propertyName));
            checkMethod.CheckNullArgument(nameof(checkMethod));

            var type = instance.GetType();

            while (type != null)
            {
                propertyInfo = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                // GetProperty returns null when the name is absent. The selectors use ?. so a null
                // propertyInfo yields null here and the loop moves on to the base type.
                if (checkMethod(propertyInfo) != null)
                {
                    return true;
                }

                type = type.BaseType;
            }

            propertyInfo = null;
            return false;
        }

        /// <summary>
        /// Same typed rule as for properties: a field that exists but holds null, or holds another
        /// type, gives false.
        /// </summary>
        public static Boolean TryGetFieldValue<T>(this Object instance, String fieldName, out T fieldValue)
        {
            fieldValue = default(T);
            return instance.TryGetFieldValue(fieldName, out Object value) && value is T t && (fieldValue = t) is not null;
        }
        public static Boolean TryGetFieldValue(this Object instance, String fieldName, out Object fieldValue)
        {
            fieldValue = null;

            try
            {
                if (!TryGetFieldInfo(instance, fieldName, out var fieldInfo))
                {
                    return false;
                }

                fieldValue = fieldInfo.GetValue(instance);

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to get value of property '" + fieldName + "'");
                return false;
            }
        }

        public static Boolean SetFieldValue(this Object instance, String fieldName, Object fieldValue)
        {
            try
            {
                if (!TryGetFieldInfo(instance, fieldName, out var fieldInfo))
                {
                    return false;
                }

                fieldInfo.SetValue(instance, fieldValue);

                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, "Failed to set value of property '" + fieldName + "'");
                return false;
            }
        }

        /// <summary>
        /// Returns the first instance field of that name, public or private, found from the runtime
        /// type upward, so a derived field hides a base field of the same name.
        /// </summary>
        private static Boolean TryGetFieldInfo(this Object instance, String fieldName, out FieldInfo fieldInfo)
        {
            CheckNullArgument(instance, nameof(instance));
            fieldName.CheckNullOrEmptyArgument(nameof(fieldName));

            var type = instance.GetType();

            while (type != null)
            {
                fieldInfo = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fieldInfo != null)
                {
                    return true;
                }

                type = type.BaseType;
            }

            fieldInfo = null;
            return false;
        }

        /// <summary>
        /// Returns the value unchanged so the check can be chained. Only a null reference, or a
        /// null Nullable, throws.
        /// </summary>
        public static T CheckNullArgument<T>(this T value, String parameterName)
        {
            if (value is null)
            {
                throw new ArgumentNullException(parameterName, "Null argument for '" + parameterName + "' not allowed");
            }

            return value;
        }

        /// <summary>
        /// Combines hashes starting at 17 and, for each non-null object, multiplying by 31 and
        /// adding its hash. Overflow wraps silently in the default unchecked context. Nulls are
        /// skipped entirely, so (x, null) and (null, x) hash alike. Example: obj1 with hash 5, obj2
        /// with hash 2, and no more objects give (17*31+5)*31+2 = 16493.
        /// </summary>
        public static Int32 GetHashCode(this Object obj1, Object obj2, params Object[] objs)
        {
            var hash = 17;
            AddObject(obj1);
            AddObject(obj2);
            for (var i = 0; i < objs.Length; i++)
            {
                AddObject(objs[i]);
            }

            return hash;

            void AddObject(Object obj)
            {
                if (obj is not null)
                {
                    hash *= 31;
                    hash += obj.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Returns the first attribute of type T on the object's runtime type, or null when there
        /// is none or obj is null. With inherit set, attributes declared on base classes are also
        /// searched.
        /// </summary>
        public static T GetCustomAttribute<T>(this Object obj, Boolean inherit) where T : System.Attribute =>
                obj?.GetType().GetCustomAttributes(typeof(T), inherit).FirstOrDefault() as T;
    }
}
