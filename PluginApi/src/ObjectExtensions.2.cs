/*
 * Reflection and serialization helpers, written as extension methods on any object. They copy
 * matching public properties, deep-copy through a JSON round trip, and call methods by name,
 * optionally on a separate task with a timeout. They also raise events by reading their backing
 * delegate field, and read or write non-public properties and fields by name. The Try methods
 * signal failure by returning false and log caught exceptions through Tracer, while the non-Try
 * wrappers turn that false into an exception. Property, field and event lookups walk from the
 * runtime type up through its base types; the class holds no fields, so calls share no state here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace Zalbevan
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Properties are matched by exact, case-sensitive name: a readable public instance
        /// property is copied into the writable target property of the same name when both have the
        /// same type. When the types differ and convertToString is true, a string target receives
        /// the source value's ToString(), with null staying null. Any other pair, and any property
        /// without a counterpart, is skipped, and a null source or target makes the call do
        /// nothing.
        /// </summary>
        public static void CopyPublicPropertiesTo(this Object source, Object target, Boolean convertToString = true)
        {
            PropertyInfo targetProperty;

            if (source == null || target == null) { return; }

            // Find out properties we can read
            IEnumerable<PropertyInfo> sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead);
            // The Where query is deferred, so it is enumerated again for each source property in
            // the loop below.
            IEnumerable<PropertyInfo> targetProperties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite);

            foreach (var sourceProperty in sourceProperties)
            {
                targetProperty = targetProperties.FirstOrDefault(tp => tp.Name == sourceProperty.Name);
                if (targetProperty != null)
                {
                    if (targetProperty.PropertyType == sourceProperty.PropertyType)
                    {
                        targetProperty.SetValue(target, sourceProperty.GetValue(source));
                    }
                    else if (convertToString && typeof(String) == targetProperty?.PropertyType)
                    {
                        targetProperty.SetValue(target, sourceProperty.GetValue(source)?.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Copies by serializing with JsonHelpers.SerializeObject and deserializing the text back
        /// into T, so the copy holds only what that round trip carries. A null source returns
        /// default(T) without serializing anything.
        /// </summary>
        public static T CreateDeepCopy<T>(this T source, Boolean verify = true)
        {
            if(source == null) { return default(T); }
            var serialized = JsonHelpers.SerializeObject(source);
            var target = JsonHelpers.DeserializeObject<T>(serialized);
            if (verify)
            {
                // With verify on, the copy is serialized again and compared with the first text;
                // any difference throws InvalidOperationException instead of returning the copy.
                if (!JsonHelpers.SerializeObject(target).Equals(serialized, StringComparison.InvariantCulture))
                {
                    throw new InvalidOperationException("Deserialized object was different from the original one.");
                }
            }
            return target;
        }

        /// <summary>
        /// Throws a plain Exception whenever the Try form returns false, which covers a missing
        /// method and a method that threw alike.
        /// </summary>
        public static Object InvokeMethod(this Object instance, String methodName, params Object[] parameters)
        {
            return TryInvokeMethod(instance, methodName, out Object result, parameters) ? result : throw new Exception("Method " + methodName + " do not exist.");
        }

        /// <summary>
        /// Discards the result; true only means a method was found and its call did not throw.
        /// </summary>
        public static Boolean TryInvokeMethod(this Object instance, String methodName, params Object[] parameters) => 
            TryInvokeMethod(instance, methodName, out Object _, parameters);
    
        public static Boolean TryInvokeMethod<T>(this Object instance, String methodName, out T result, params Object[] parameters)
        {
            result = default(T);
            // The method is looked up by name and argument count through GetMethodInfo; a null
            // instance leaves methodInfo null and gives false.
            MethodInfo methodInfo = instance?.GetType().GetMethodInfo(methodName, parameters.Length);
            if (null == methodInfo) { return false; }

            try
            {
                // The invoke and the cast to T share one try block, so a result that is not a T,
                // including null when T is a value type, is logged and reported as false just like
                // an exception from the method itself.
                result = (T)methodInfo.Invoke(instance, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Method " + methodName + " failed");
                return false;
            }
        }

        /// <summary>
        /// True only when the call succeeds and returns true; a method returning null makes the
        /// unboxing to Boolean throw inside the try, which gives false.
        /// </summary>
        public static Boolean TryInvokeBooleanMethod(this Object instance, String methodName, params Object[] parameters) => 
            TryInvokeMethod(instance, methodName, out Boolean result, parameters) && result;

        public static Object InvokeMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters)
        { 
            // Reached on a missing method, a failed call or a timeout alike, since the Try form
            // returns false for each.
            return TryInvokeMethodWithTimeout(instance, methodName, timeout, out Object result, parameters) ? result : throw new Exception("Method " + methodName + "timed out.");
        }

        public static Boolean TryInvokeMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters) =>
            TryInvokeMethodWithTimeout(instance, methodName, timeout, out Object _, parameters);
    
        /// <summary>
        /// Unlike TryInvokeMethod, a null instance or method name throws ArgumentNullException here
        /// rather than returning false.
        /// </summary>
        public static Boolean TryInvokeMethodWithTimeout<T>(this Object instance, String methodName, Int32 timeout, out T result, params Object[] parameters)
        {
            CheckNullArgument(instance, nameof(instance));
            CheckNullArgument(methodName, nameof(methodName));

            result = default(T);
            var objType = instance?.GetType();
            MethodInfo methodInfo = objType?.GetMethodInfo(methodName, parameters.Length);
            if (null == methodInfo) { return false; }

            var invocationResult = default(T);
            var succeeded = true;
            // The call runs on a task started by Helpers.StartNewTask; its result and any failure
            // come back through the captured invocationResult and succeeded locals.
            var task = Helpers.StartNewTask(() =>
            {
                try
                {
                    invocationResult = (T)methodInfo.Invoke(instance, parameters);
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, $"Method {methodName} failed");
                    succeeded = false;
                }
            });

            // Task.Wait returns false once timeout milliseconds pass, and -1 waits indefinitely.
            // Nothing here stops the call, so it can keep running after this method has returned
            // false.
            var timedOut = !task.Wait(timeout);
            // A logged failure is checked before the timeout, so a call that failed within the
            // time returns false without a second log entry.
            if (!succeeded)
            {
                return false;
            }

            if (timedOut)
            {
                Tracer.Error($"Method {methodName} timeouted after {timeout} milliseconds");
                return false;
            }

            result = invocationResult;
            return succeeded;
        }

        public static Boolean TryInvokeBooleanMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters) =>
            TryInvokeMethodWithTimeout(instance, methodName, timeout, out Boolean result, parameters) && result;

        /// <summary>
        /// Raises the event on the calling thread, handler by handler; returns false when no
        /// handler is subscribed or a handler throws.
        /// </summary>
        public static Boolean InvokeEvent<T>(this object instance, String eventName, T eventArgs) where T : EventArgs => 
            TryInvokeEvent(instance, false, eventName, eventArgs);
        /// <summary>
        /// Starts each handler on its own task and returns true without waiting, so exceptions from
        /// handlers do not reach this method's catch.
        /// </summary>
        public static Boolean InvokeEventAsync<T>(this object instance, String eventName, T eventArgs) where T : EventArgs => 
            TryInvokeEvent(instance, true, eventName, eventArgs);

        /// <summary>
        /// Each handler is invoked with the arguments (instance, eventArgs), so it must take a
        /// sender and an args parameter in that order.
        /// </summary>
        private static Boolean TryInvokeEvent<T>(this Object instance, Boolean async, String eventName, T eventArgs) where T : EventArgs
        {
            try
            {
                Type objType = instance?.GetType();
                // For a null instance objType is null, no field is found, and the call ends in the
                // warning below with false.
                FieldInfo field = GetBackingEventField(objType);

                if (field?.GetValue(instance) is MulticastDelegate multicast)
                {
                    // Handlers are called in invocation-list order. In the synchronous path, an
                    // exception from one, wrapped by MethodInfo.Invoke, jumps to the catch and
                    // skips the handlers after it.
                    Delegate[] subs = multicast.GetInvocationList();
                    for (Int32 i = 0; i < subs.Length; i++)
                    {
                        var handler = subs[i];
                        if (async)
                        {
                            // handler is declared inside the loop, so each task captures its own
                            // delegate.
                            Helpers.StartNewTask(() => handler.Method.Invoke(handler.Target, new Object[] { instance, eventArgs }));
                        }
                        else
                        {
                            handler.Method.Invoke(handler.Target, new Object[] { instance, eventArgs });
                        }
                    }
                    return true;
                }
                else
                {
                    Tracer.Warning("Event " + eventName + " called but there was no handler registered in " + objType?.FullName + ".");
                }

                // Walks from the runtime type up through base types, because a field-like event's
                // backing field is private to the declaring class and GetField with these flags
                // does not return private fields of base classes.
                FieldInfo GetBackingEventField(Type ownerType)
                {
                    for (Type type = ownerType; type != null; type = type.BaseType)
                    {
                        // find event using reflection
                        var eventField = type.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
                        // A field named like the event counts only if its type is
                        // MulticastDelegate or derives from it.
                        if (eventField != null && eventField.FieldType.IsSubclassOf(typeof(MulticastDelegate))) // the field must be a delegate!!!
                        {
                            return eventField;
                        }
                        if (eventField != null && typeof(MulticastDelegate) == eventField.FieldType)
                        {
                            return eventField;
                        }
                        // Fallback lookup by a name built from "<" and ToUpperSafe of the event
                        // name. This match is returned without a type check, and a non-delegate
                        // value then fails the MulticastDelegate test in the caller.
                        eventField = type.GetField("<" + eventName.ToUpperSafe(), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
                        if (eventField != null)
                        {
                            return eventField;
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Event " + eventName + " invocation threw an exception");
            }
            return false;
        }

        public static Boolean TryGetPropertyValue<T>(this object instance, String propertyName, out T propertyValue)
        {
            // A property that exists but holds null, or holds a value that is not a T, also gives
            // false, because the is-pattern fails in both cases.
            if (instance.TryGetPropertyValue(propertyName, out Object value) && value is T valueT)
            {
                propertyValue = valueT;
                return true;
            }
            propertyValue = default(T);
            return false;
        }

        /// <summary>
        /// Only non-public instance properties are found, since TryGetPropertyInfo searches with
        /// NonPublic alone; if no level has a getter the result is false.
        /// </summary>
        public static Boolean TryGetPropertyValue(this object instance, String propertyName, out Object propertyValue)
        {
            propertyValue = null;
            // The argument checks in TryGetPropertyInfo throw inside this try, so a null instance
            // is logged and returns false instead of propagating.
            try
            {
                if (TryGetPropertyInfo(instance, propertyName, p => p?.GetMethod, out PropertyInfo propertyInfo))
                {
                    propertyValue = propertyInfo.GetValue(instance);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex,  $"Property {propertyName} invocation threw an exception");
            }
            return false;
        }
    
        /// <summary>
        /// Needs a setter on some level of the hierarchy; a value of the wrong type makes SetValue
        /// throw, which is logged and returned as false.
        /// </summary>
        public static Boolean SetPropertyValue(this object instance, String propertyName, Object propertyValue)
        {
            try
            {
                if (TryGetPropertyInfo(instance, propertyName, p => p?.SetMethod, out PropertyInfo propertyInfo))
                {
                    propertyInfo.SetValue(instance, propertyValue);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex,  $"Property {propertyName} invocation threw an exception");
            }
            return false;
        }
    
        /// <summary>
        /// getterSetterMethod picks the accessor that must exist: the getter for reads and the
        /// setter for writes. A level whose property lacks that accessor is skipped and the search
        /// moves to the base type. GetProperty returns null when nothing matches, which is why both
        /// selectors use ?.
        /// </summary>
        private static Boolean TryGetPropertyInfo(this object instance, String propertyName, Func<PropertyInfo, MethodInfo> getterSetterMethod, out PropertyInfo propertyInfo)
        {
            CheckNullArgument(instance, nameof(instance));
            propertyName.CheckNullOrEmptyArgument(nameof(propertyName));
            CheckNullArgument(getterSetterMethod, nameof(getterSetterMethod));

            Type type = instance.GetType();
            while (type != null)
            {
                propertyInfo = type.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Instance);
                if (getterSetterMethod(propertyInfo) != null)
                {
                    return true;
                }
                type = type.BaseType;
            }
            propertyInfo = null;
            return false;
        }

        public static Boolean TryGetFieldValue<T>(this object instance, String fieldName, out T fieldValue)
        {
            if (instance.TryGetFieldValue(fieldName, out Object value) && value is T valueT)
            {
                fieldValue = valueT;
                return true;
            }
            fieldValue = default(T);
            return false;
        }

        /// <summary>
        /// Reads non-public instance fields only; a null instance throws inside TryGetFieldInfo and
        /// is logged here, giving false.
        /// </summary>
        public static Boolean TryGetFieldValue(this object instance, String fieldName, out Object fieldValue)
        {
            fieldValue = null;
            try
            {
                if (TryGetFieldInfo(instance, fieldName, out FieldInfo fieldInfo))
                {
                    fieldValue = fieldInfo.GetValue(instance);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex,  $"Field {fieldName} invocation threw an exception");
            }
            return false;
        }

        /// <summary>
        /// Uses the same lookup as TryGetFieldValue; SetValue exceptions, such as a value of a
        /// mismatched type, are logged and give false.
        /// </summary>
        public static Boolean SetFieldValue(this object instance, String fieldName, Object fieldValue)
        {
            try
            {
                if(TryGetFieldInfo(instance, fieldName, out FieldInfo fieldInfo))
                {
                    fieldInfo.SetValue(instance, fieldValue);
                    return true;
                } 
            }
            catch (Exception ex)
            {
                Tracer.Error(ex,  $"Field {fieldName} invocation threw an exception");
            }
            return false;
        }
    
        /// <summary>
        /// Searches each level for a non-public instance field with exactly this name, most-derived
        /// first, so a private field in a subclass hides a base field of the same name.
        /// </summary>
        private static Boolean TryGetFieldInfo(this object instance, String fieldName, out FieldInfo fieldInfo)
        {
            CheckNullArgument(instance, nameof(instance));
            fieldName.CheckNullOrEmptyArgument(nameof(fieldName));

            Type type = instance.GetType();
            while (type != null)
            {
                fieldInfo = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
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
        /// Returns the value unchanged so the check can be used inline, and throws
        /// ArgumentNullException naming the parameter when the value is null.
        /// </summary>
        public static T CheckNullArgument<T>(this T value, String parameterName) =>
            value ?? throw new ArgumentNullException(parameterName, "Parameter " + parameterName + " can not be null.");

        /// <summary>
        /// Starts at 29 and, for each non-null argument in order, multiplies by 227 and adds that
        /// argument's hash; nulls are skipped without changing the hash. For example, obj1 hashing
        /// to 5 with obj2 null gives 29*227+5 = 6588, the same as obj1 null and obj2 hashing to 5.
        /// Overflow wraps unless checked arithmetic is enabled for the build.
        /// </summary>
        public static int GetHashCode(this object obj1, object obj2, params object[] objs)
        {
            int hash = 29;

            void AddHash( Object obj )
            {
                if(obj != null)
                {
                    hash = hash * 227;
                    hash = hash + obj.GetHashCode();
                }
            }

            AddHash(obj1);
            AddHash(obj2);

            for(int i = 0; i < objs.Length; i += 1)
            {
                AddHash(objs[i]);
            }

            return hash;
        }

        /// <summary>
        /// Reads attributes from the object's runtime type, not from a member; returns the first
        /// one of type T, or null when obj is null or none is present.
        /// </summary>
        public static T GetCustomAttribute<T>(this object obj, Boolean inherit) where T : Attribute => obj?.GetType().GetCustomAttributes(typeof(T), inherit)?.FirstOrDefault() as T;
    }
}
