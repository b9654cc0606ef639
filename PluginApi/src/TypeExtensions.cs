namespace Zalbevan {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Reflection helpers that log failures as warnings and return null or false instead of
    /// throwing.
    /// </summary>
    public static class TypeExtensions {
        /* method to check if type has specific type name */
        /* returns true if type has specified type name, false otherwise */
        public static Boolean NameIs(this Type type, String name) {
            // Comparing with true turns the null from a null type or name into false.
            return (type?.Name?.EqualsExactly(name) == true);
        }

        /* method to check if type has specific type full name */
        /* returns true if type has specified type full name, false otherwise */
        public static Boolean FullNameIs(this Type type, String fullName) {
            // FullName is null for generic type parameters and for some generic types, so those
            // give false here rather than a match.
            return (type?.FullName?.EqualsExactly(fullName) == true);
        }

        /* the method checks if given type is inherited from given base type */
        public static Boolean IsInheritedFrom(this Type type, Type baseType) {
            // baseType must not be null, since its FullName is read without a null check.
            return IsInheritedFrom(type, baseType.FullName);
        }

        /* the method checks if given type is inherited from given base type */
        /* if type contain full type name of base type return is returns true, else false */
        public static Boolean IsInheritedFrom(this Type type, String fullBaseTypeName) {
            /* get type base type */
            type = type?.BaseType;
            /* check if the type is not defined stop recursive search */
            if (null == type) {
                /* reached null type, no more recursion - return false */
                return false;
            }
            /* check if the type full name contains point separated type name */
            if (type.FullNameIs(fullBaseTypeName) == true) {
                /* base type full name is equal to given fullBaseTypeName - return true */
                return true;
            }
            /* check the interfaces of the base type */
            foreach (var interfaceType in type.GetInterfaces()) {
                // GetInterfaces also returns inherited interfaces. The starting type itself is
                // never compared, because matching begins at its base type.
                if (interfaceType.FullNameIs(fullBaseTypeName) || interfaceType.IsInheritedFrom(fullBaseTypeName)) {
                    return true;
                }
            }
            /* recursively call the method */
            return IsInheritedFrom(type, fullBaseTypeName);
        }

        /* method tries to create instance of specified type with provided arguments */
        public static Object CreateInstance(this Type type, params Object[] args) {
            // A missing constructor, bad arguments or a throwing constructor are all logged and
            // turned into a null return. A constructor's own exception arrives wrapped in
            // TargetInvocationException. An empty args array uses the parameterless constructor.
            try {
                /* check if some parameters are passed */
                if (0 < args.Length) {
                    /* create instance of type with specified arguments */
                    return Activator.CreateInstance(type, args);
                }
                /* no arguments specified - create object with parameterless constructor */
                return Activator.CreateInstance(type);
            }
            catch (Exception exc) {
                /* report with function warning */
                Tracer.Warning(exc, $"TypeExtensions::CreateInstance(): unable to create instance instance of type [{(type?.FullName)}] with [{args.Length}] arguments");
            }
            /* function failed - return null reference */
            return null;
        }

        /* method tries to create instance of specified type with provided arguments */
        public static Boolean TryCreateInstance(this Type type, out Object instance, params Object[] args) {
            // The out value is null whenever false is returned, so callers can rely on it on both
            // paths.
            try {
                /* check if some parameters are passed */
                if (0 < args.Length) {
                    /* create instance of type with specified arguments */
                    instance = Activator.CreateInstance(type, args);
                }
                else {
                    /* no arguments specified - create object with parameterless constructor */
                    instance = Activator.CreateInstance(type);
                }
                /* function passed instance instance was created - set result as true */
                return true;
            }
            catch (Exception exc) {
                /* report with function warning */
                Tracer.Warning(exc, $"TypeExtensions::TryCreateInstance(): unable to create instance of type [{(type?.FullName)}] with [{args.Length}] arguments");
            }
            /* function failed set instance output reference to null */
            instance = null;
            /* function failed - return false */
            return false;
        }

        /* create instance of type using non public constructor */
        public static Object CreateInstanceUsingNonPublicConstructor(this Type type, params Object[] args) {
            // Only non-public instance constructors are searched, so a public constructor with the
            // same signature is not found. The signature comes from the runtime types of the
            // arguments. A null argument leaves a null entry in the types array, which
            // GetConstructor rejects with an exception that ends in the catch below.
            try {
                /* loop and convert the arguments values  into theirs types list*/
                Type[] parameterTypes = Array.ConvertAll(array: args, converter: (arg) => { return (arg?.GetType()); });
                /* get constructor according to its signature - parameter types */
                ConstructorInfo constructor = type?.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, binder: null, types: parameterTypes, modifiers: null);
                /* check if constructor info is not valid - constructor info is null, type do not have desired constructor */
                if (constructor == null) {
                    /* type do not have non public constructor with desired argument count, warn and return null reference */
                    Tracer.Warning($"TypeExtension::CreateInstanceUsingNonPublicConstructor() specified [{args.Length}] arguments, type [{(type?.FullName)}] do not contain given non public constructor");
                    /* function failed - return null reference */
                    return null;
                }
                /* create instance of type using non public constructor */
                return constructor.Invoke(args);
            }
            catch (Exception exc) {
                /* report with function warning */
                Tracer.Warning(exc, $"TypeExtensions::CreateInstanceUsingNonPublicConstructor(): unable to create instance of type [{(type?.FullName)}] with [{args.Length}] arguments");
            }
            /* function failed - return null reference */
            return null;
        }

        /* get methods list - go up-hierarchy to search for given method name */
        public static MethodInfo GetMethodInfo(this Type type, String methodName, Int32 numberOfParameters = -1) {
            /* search the type and its base types for the method */
            MethodInfo methodInfo = FindMethodInfo(type);
            /* check if method information was not found in inheritance tree */
            if (null == methodInfo) {
                // Not finding the method is logged rather than thrown, so callers must check for
                // null.
                Tracer.Warning($"method [{methodName}] not found in type [{type?.FullName}]");
            }
            /* return result */
            return methodInfo;

            /* scan list of methods of given type, traverse up the hierarchy if method is not found */
            MethodInfo FindMethodInfo(Type currentType) {
                /* reached the top of the hierarchy - method not found */
                if (null == currentType) {
                    return null;
                }
                // GetMethods without DeclaredOnly already returns inherited public and protected
                // methods, but private methods of a base type appear only when that base type is
                // queried itself. That is why the search walks up. A failure at one level is
                // logged and the walk goes on to the base type.
                try {
                    /* get methods with given name */
                    IEnumerable<MethodInfo> methods = currentType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where((m) => {
                        return (m.Name.EqualsExactly(methodName));
                    });
                    /* check if number of parameters is defined, perform filtering by that argument */
                    if (0 <= numberOfParameters) {
                        /* filter methods by passed arguments */
                        methods = methods.Where((m) => {
                            // A negative numberOfParameters, the default -1, keeps every overload.
                            // When several methods still match, the first is taken, and reflection
                            // gives no fixed order for overloads.
                            return (numberOfParameters == m.GetParameters().Length);
                        });
                    }
                    /* get first currently available value */
                    MethodInfo currentMethodInfo = methods.FirstOrDefault();
                    /* check if result is value */
                    if (currentMethodInfo != null) {
                        /* return result */
                        return currentMethodInfo;
                    }
                }
                catch (Exception exc) {
                    /* report error and continue with the base type */
                    Tracer.Warning(exc, $"TypeExtensions::GetMethodInfo() Unable to locate method [{methodName}] in type [{type?.FullName}] and it's parents");
                }
                /* loop and search for method information in parameter hierarchy up the tree */
                return FindMethodInfo(currentType.BaseType);
            }
        }

        /* search for events by name traversing whole inheritance tree */
        public static EventInfo GetEventInfo(this Type type, String eventName) {
            /* scan event list of given type, if event info is not found - traverse up the hierarchy to base type */
            var info = (eventName: eventName, parametricType: type);
            // The tuple carries the starting type down the recursion, so a warning raised at any
            // level names the type the caller asked about.
            EventInfo eventInfo = type.GetEventInfo(ref info);
            /* check if event information was not found in inheritance tree */
            if (null == eventInfo) {
                Tracer.Warning($"event [{eventName}] not found in type [{type?.FullName}] hierarchy");
            }
            /* return result */
            return eventInfo;
        }

        /* search for specific event, response local references: event name, parametric type */
        private static EventInfo GetEventInfo(this Type type, ref (String eventName, Type parametricType) info) {
            /* reached the top of the hierarchy - event not found */
            if (null == type) {
                return null;
            }
            // An exception at any level ends the whole search with null, while GetMethodInfo goes
            // on to the base type instead. Calling the extension on a null BaseType is allowed,
            // because the null check above stops the walk after object.
            try {
                /* recursively ask for event info */
                return type.GetEvent(info.eventName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) ??
                       type.BaseType.GetEventInfo(ref info);
            }
            catch (Exception exc) { Tracer.Warning(exc, $"TypeExtensions::GetEventInfo() Unable to locate event [{info.eventName}] in type [{info.parametricType?.FullName}] and it's parents"); }
            /* not found */
            return null;
        }

        /* create enumerator for all types composition */
        /* create list of all parent types */
        public static IEnumerable<Type> GetSelfAndBaseTypes(this Type type) {
            // This is lazy, so nothing is read until enumeration. The type itself comes first and
            // object comes last. Interfaces are not included, and a null type yields an empty
            // sequence.
            while (type != null) {
                yield return type;
                /* take parent type and traverse up in the hierarchy */
                type = type.BaseType;
            }
        }

        /* search the type hierarchy for property with given name that has set method */
        public static PropertyInfo GetPropertyWithSetMethod(this Type type, String propertyName) {
            /* get all types defined in the type - including in the base types */
            while (type != null) {
                /* get property in type */
                PropertyInfo propertyInfo = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                /* check if type contain property with given name and active set method associated */
                if (propertyInfo?.SetMethod != null) {
                    /* type do contain property and active set method associated with its get/set information - success. */
                    return propertyInfo;
                }
                /* go up in the type hierarchy */
                type = type.BaseType;
            }
            /* type contain property with given name and the set method associated was not found */
            return null;
        }

        /* return true if method is overriden */
        /* return false, if method is not overriden, the type do not contain defined method by its name */
        public static Boolean IsMethodOverriden(this Type type, String methodName) {
            /* check if a method with given name declared in the type has its base definition in another type */
            return type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Any((m) => {
                return (m.Name.EqualsExactly(methodName) && m.GetBaseDefinition().DeclaringType != m.DeclaringType);
            });
        }
    }
}
