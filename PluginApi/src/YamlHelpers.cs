/*
 * Converts objects to and from YAML text and files through one shared YamlDotNet serializer and
 * one shared deserializer, each built on first use. The serializer writes camelCase keys and
 * leaves out empty collections. It orders properties base class first through SortedTypeInspector
 * and double-quotes multiline strings through DoubleQuotedMultilineEventEmitter. The deserializer
 * uses the same naming, skips unknown keys and reads List<String> values through
 * EmptyStringListTypeConverter. The Try methods catch failures, log them through Tracer and return
 * false with a null result; the plain and file-based methods are built on them.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using YamlDotNet.Core;
    using YamlDotNet.Core.Events;
    using YamlDotNet.Serialization;
    using YamlDotNet.Serialization.EventEmitters;
    using YamlDotNet.Serialization.ObjectFactories;
    using YamlDotNet.Serialization.TypeInspectors;

    public static class YamlHelpers
    {
        /// <summary>
        /// With isThreadSafe set, each instance is built at most once, even when several threads
        /// ask for it first at the same time, and every later caller shares it.
        /// </summary>
        private static readonly Lazy<ISerializer> _serializerAccessor = new Lazy<ISerializer>(YamlHelpers.BuildSerializer, isThreadSafe: true);
        private static readonly Lazy<IDeserializer> _deserializerAccessor = new Lazy<IDeserializer>(YamlHelpers.BuildDeserializer, isThreadSafe: true);

        /// <summary>
        /// Because empty collections are omitted, a list with no items writes no key at all, and on
        /// reading back that property keeps whatever value its constructor set.
        /// </summary>
        private static ISerializer BuildSerializer() =>
            new SerializerBuilder()
                .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitEmptyCollections)
                .WithNamingConvention(YamlDotNet.Serialization.NamingConventions.CamelCaseNamingConvention.Instance)
                .WithTypeInspector(a => new SortedTypeInspector(a))
                .WithEventEmitter(a => new DoubleQuotedMultilineEventEmitter(a))
                .Build();

        public static ISerializer Serializer => YamlHelpers._serializerAccessor.Value;

        /// <summary>
        /// Null means serialization failed, and that failure has already been logged.
        /// </summary>
        public static String Serialize(Object value)
            => YamlHelpers.TrySerialize(value, out var yaml) ? yaml : null;

        public static Boolean TrySerialize(Object value, out String yaml)
        {
            try
            {
                yaml = YamlHelpers.Serializer.Serialize(value);
                return true;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $"Cannot serialize .yml");

                yaml = null;
                return false;
            }
        }

        public static Boolean SerializeToFile(Object value, String filePath)
        {
            // When serialization fails, the null result is handed to WriteTextFile unchanged.
            var yaml = YamlHelpers.Serialize(value);
            return IoHelpers.WriteTextFile(filePath, yaml);
        }

        private static IDeserializer BuildDeserializer() =>
            new DeserializerBuilder()
                .IgnoreUnmatchedProperties()
                .WithNamingConvention(YamlDotNet.Serialization.NamingConventions.CamelCaseNamingConvention.Instance)
                .WithTypeConverter(new EmptyStringListTypeConverter())
                .Build();

        public static IDeserializer Deserializer => YamlHelpers._deserializerAccessor.Value;

        public static Boolean TryDeserialize<T>(String yaml, out T value)
            where T : class
        {
            try
            {
                // Null input returns false without a log entry, whereas a parse failure is logged
                // as a damaged file.
                if (yaml != null)
                {
                    value = YamlHelpers.Deserializer.Deserialize<T>(yaml.RemoveUtfPreamble());
                    return true;
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception, $".yml file is damaged, cannot deserialize");
            }

            value = null;
            return false;
        }

        public static Boolean TryDeserializeFromFile<T>(String filePath, out T value)
            where T : class
            => YamlHelpers.TryDeserialize<T>(IoHelpers.ReadTextFile(filePath), out value);
    }

    // Enables writing sorted YAML
    internal class SortedTypeInspector : TypeInspectorSkeleton
    {
        /// <summary>
        /// The inner inspector from the builder chain decides which properties exist and what they
        /// are called; this class only changes their order.
        /// </summary>
        private readonly ITypeInspector _typeInspector;

        public SortedTypeInspector(ITypeInspector typeInspector)
            => this._typeInspector = typeInspector;

        public override String GetEnumName(Type enumType, String name) => this._typeInspector.GetEnumName(enumType, name);

        public override String GetEnumValue(Object enumValue) => this._typeInspector.GetEnumValue(enumValue);

        public override IEnumerable<IPropertyDescriptor> GetProperties(Type type, Object container)
        {
            // Order by derived order
            var newList = this._typeInspector.GetProperties(type, container).ToList();
            // The list is built base-first by inserting at the front, so for Derived : Base it
            // ends as [Object, Base, Derived].
            var typeHierarchy = new List<Type>();

            do
            {
                typeHierarchy.Insert(0, type);
                type = type.BaseType;
            }
            while (type != null);

            var newProperties = new List<IPropertyDescriptor>();
            foreach (var subType in typeHierarchy)
            {
                // GetRuntimeProperties also returns inherited properties. Base's properties are
                // therefore added while Base is visited, and the Derived pass skips them as
                // duplicates, which puts base-class keys ahead of derived ones.
                foreach (var propertyInfo in this.GetAllProperties(subType).ToList())
                {
                    // A reflected property that is missing from the inner inspector's list is
                    // dropped, so the inner inspector's filtering still applies.
                    var property = newList.Find(_ => _.Name.EqualsNoCase(propertyInfo.Name));
                    if (property == null)
                    {
                        continue;
                    }

                    if (newProperties.Any(_ => _.Name.EqualsNoCase(property.Name)))
                    {
                        continue;
                    }

                    newProperties.Add(property);
                }
            }

            return newProperties;
        }

        /// <summary>
        /// An interface does not report the properties of the interfaces it extends, so for an
        /// interface those are gathered through GetInterfaces as well. Its BaseType is null, so the
        /// type hierarchy for an interface holds just that interface.
        /// </summary>
        private IEnumerable<global::System.Reflection.PropertyInfo> GetAllProperties(Type type)
            => type.GetTypeInfo().IsInterface
                ? new[] { type }.Concat(type.GetInterfaces()).SelectMany(i => i.GetRuntimeProperties().Where(SortedTypeInspector.IsPublicProperty))
                : type.GetRuntimeProperties().Where(SortedTypeInspector.IsPublicProperty);

        /// <summary>
        /// Keeps properties that have an instance getter. A write-only property has a null
        /// GetMethod, the comparison null == false is false, and that property is excluded.
        /// </summary>
        private static Boolean IsPublicProperty(global::System.Reflection.PropertyInfo property)
            => property.GetMethod?.IsStatic == false;
    }

    // Writes double-quoted strings as is, including a newline
    public class DoubleQuotedMultilineEventEmitter : ChainedEventEmitter
    {
        /// <summary>
        /// The YAML line-break characters: carriage return, line feed, next line, line separator
        /// and paragraph separator.
        /// </summary>
        private readonly Char[] _newSpecifiers = { '\r', '\n', '\u0085', '\u2028', '\u2029' };

        public DoubleQuotedMultilineEventEmitter(IEventEmitter nextEmitter)
            : base(nextEmitter)
        {
        }

        public override void Emit(ScalarEventInfo eventInfo, IEmitter emitter)
        {
            // Only strings that contain a line break are forced to double-quoted style. For
            // example, "a\nb" is forced, while "ab" keeps whatever style the rest of the chain
            // picks.
            if (eventInfo.Source.Value is String { } valueString
                &&
                valueString.IndexOfAny(this._newSpecifiers) >= 0)
            {
                eventInfo.Style = ScalarStyle.DoubleQuoted;
            }

            base.Emit(eventInfo, emitter);
        }
    }

    // Allows empty strings as list items
    public class EmptyStringListTypeConverter : IYamlTypeConverter
    {
        /// <summary>
        /// Matches exactly List&lt;String&gt;; other list or collection types get the default
        /// handling.
        /// </summary>
        public Boolean Accepts(Type type) => type == typeof(List<String>);

        public Object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
        {
            // Any scalar where a list is expected becomes an empty list and its text is discarded,
            // both for an empty value and for a plain word.
            if (parser.TryConsume<Scalar>(out var nullOrEmpty))
            {
                return new List<String>();
            }

            // Default behavior
            if (parser.TryConsume<SequenceStart>(out var sequence))
            {
                var list = new List<String> { };
                while (!parser.Accept<SequenceEnd>(out _))
                {
                    // Items must be scalars. A nested sequence or mapping makes Consume<Scalar>
                    // throw, and TryDeserialize catches and logs that.
                    var scalar = parser.Consume<Scalar>();
                    list.Add(scalar.Value);
                }

                // Accept only peeks, so this consumes the SequenceEnd and leaves the parser on the
                // next node.
                parser.MoveNext();

                return list;
            }

            // Reached for a mapping or any other node that is neither a scalar nor a sequence.
            throw new InvalidOperationException(this.GetType().Name + " is not expected to be used in this context.");
        }

        public void WriteYaml(IEmitter emitter, Object value, Type type, ObjectSerializer serializer)
        {
            var list = value as List<String>;

            // Lists are always written as a block sequence, one item per line.
            emitter.Emit(new SequenceStart(AnchorName.Empty, TagName.Empty, true, SequenceStyle.Block));
            foreach (var item in list)
            {
                // Null items are written as empty strings, so the sequence loop in ReadYaml reads
                // them back as "" rather than null.
                emitter.Emit(new Scalar(item ?? ""));
            }

            emitter.Emit(new SequenceEnd());
        }
    }
}
