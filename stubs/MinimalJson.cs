// Stand-in for MinimalJson (the small JSON library the game's scripts use): a plain replacement over System.Text.Json, not the real library.
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using Node = System.Text.Json.Nodes.JsonNode;
using NodeObject = System.Text.Json.Nodes.JsonObject;
using NodeArray = System.Text.Json.Nodes.JsonArray;
using NodeValue = System.Text.Json.Nodes.JsonValue;

namespace MinimalJson
{
    /// <summary>A JSON value: a view of a System.Text.Json node (a null node is JSON null).</summary>
    public class JsonValue
    {
        // Compact output; only quotes, backslashes and control characters are escaped.
        private static readonly JsonSerializerOptions WriteOptions =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal readonly Node node;

        internal JsonValue(Node node)
        {
            this.node = node;
        }

        internal static JsonValue Wrap(Node node)
        {
            if (node is NodeObject)
            {
                return new JsonObject((NodeObject)node);
            }
            if (node is NodeArray)
            {
                return new JsonArray((NodeArray)node);
            }
            return new JsonValue(node);
        }

        internal static JsonValue Parse(string text)
        {
            return Wrap(Node.Parse(text));
        }

        // A node can have one parent only, so a value already held elsewhere is copied.
        internal Node Attach()
        {
            if (node != null && node.Parent != null)
            {
                return node.DeepClone();
            }
            return node;
        }

        private JsonValueKind Kind
        {
            get { return node == null ? JsonValueKind.Null : node.GetValueKind(); }
        }

        public int asInt()
        {
            if (Kind != JsonValueKind.Number)
            {
                throw new InvalidOperationException("Not a number: " + this);
            }
            return node.GetValue<int>();
        }

        public string asString()
        {
            if (Kind != JsonValueKind.String)
            {
                throw new InvalidOperationException("Not a string: " + this);
            }
            return node.GetValue<string>();
        }

        public JsonObject asObject()
        {
            JsonObject obj = this as JsonObject;
            if (obj == null)
            {
                throw new InvalidOperationException("Not an object: " + this);
            }
            return obj;
        }

        public JsonArray asArray()
        {
            JsonArray arr = this as JsonArray;
            if (arr == null)
            {
                throw new InvalidOperationException("Not an array: " + this);
            }
            return arr;
        }

        /// <summary>Compact JSON text.</summary>
        public override string ToString()
        {
            return node == null ? "null" : node.ToJsonString(WriteOptions);
        }
    }

    /// <summary>A JSON object; names keep the order they were added in.</summary>
    public class JsonObject : JsonValue
    {
        public JsonObject() : base(new NodeObject())
        {
        }

        internal JsonObject(NodeObject node) : base(node)
        {
        }

        private NodeObject Members
        {
            get { return (NodeObject)node; }
        }

        public static JsonObject readFrom(string text)
        {
            return Parse(text).asObject();
        }

        /// <summary>The member's value, or null when the object has no member of that name.</summary>
        public JsonValue get(string name)
        {
            Node value;
            if (!Members.TryGetPropertyValue(name, out value))
            {
                return null;
            }
            return Wrap(value);
        }

        /// <summary>
        /// An add with a name that the object already has replaces that member's value here, just
        /// as set does. MinimalJson's add instead appends a second member with the same name.
        /// </summary>
        public JsonObject add(string name, int value)
        {
            return Put(name, NodeValue.Create(value));
        }

        public JsonObject add(string name, string value)
        {
            return Put(name, NodeValue.Create(value));
        }

        public JsonObject add(string name, JsonValue value)
        {
            return Put(name, value == null ? null : value.Attach());
        }

        public JsonObject set(string name, int value)
        {
            return Put(name, NodeValue.Create(value));
        }

        public JsonObject set(string name, bool value)
        {
            return Put(name, NodeValue.Create(value));
        }

        public JsonObject set(string name, string value)
        {
            return Put(name, NodeValue.Create(value));
        }

        // An existing name keeps its place and takes the new value; a new name goes last.
        private JsonObject Put(string name, Node value)
        {
            Members[name] = value;
            return this;
        }
    }

    /// <summary>A JSON array.</summary>
    public class JsonArray : JsonValue
    {
        public JsonArray() : base(new NodeArray())
        {
        }

        internal JsonArray(NodeArray node) : base(node)
        {
        }

        private NodeArray Items
        {
            get { return (NodeArray)node; }
        }

        public static JsonArray readFrom(string text)
        {
            return Parse(text).asArray();
        }

        public int size()
        {
            return Items.Count;
        }

        public JsonValue this[int index]
        {
            get { return Wrap(Items[index]); }
        }

        public JsonArray add(int value)
        {
            Items.Add((Node)NodeValue.Create(value));
            return this;
        }

        public JsonArray add(string value)
        {
            Items.Add((Node)NodeValue.Create(value));
            return this;
        }

        public JsonArray add(JsonValue value)
        {
            Items.Add(value == null ? null : value.Attach());
            return this;
        }
    }
}
