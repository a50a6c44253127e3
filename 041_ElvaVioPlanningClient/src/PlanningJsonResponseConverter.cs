/*
 * Reads and writes JSON for JsonResponse types, mapping the "message", "error" and "errors"
 * properties to entries in the response's Messages collection and back. Read walks the top-level
 * object and hands each direct property to the virtual ReadProperty. Subclasses override it to
 * claim their own properties and fall back to the base; unclaimed properties are skipped. Write
 * wraps the virtual WriteCore in an object. The base WriteCore emits info messages, errors with no
 * key as "error", and keyed errors as an "errors" array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    public abstract class PlanningJsonResponseConverter<T> : JsonConverter<T> where T : JsonResponse, new()
    {
        private const string ErrorPropertyName = "error";

        private const string ErrorsPropertyName = "errors";

        private const string CodePropertyName = "code";

        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "we validate the arguments elsewhere")]
        public override T? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            Throw.IfNull(typeToConvert, nameof(typeToConvert));
            Throw.IfNull(options, nameof(options));

            if(reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException();
            }

            T? response = null;
            // Reads to the matching end of the object; only its own properties are handled, and
            // values of unhandled properties are skipped whole.
            var depth = reader.CurrentDepth;
            while (reader.Read())
            {
                // The response is created on the first token after the opening brace, so even {}
                // gives a non-null response with Success true. Only an "error" property sets
                // Success to false.
                if(response is null)
                {
                    response = new T
                    {
                        Success = true
                    };
                }

                if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == depth)
                {
                    break;
                }

                // Only names at depth + 1 are this object's own properties; names inside nested
                // values fail this check.
                if (reader.TokenType == JsonTokenType.PropertyName && reader.CurrentDepth == depth + 1)
                {
                    var propertyName = reader.GetString();

                    if (!ReadProperty(ref reader, response, propertyName!, options))
                    {
                        // After a PropertyName token, Skip moves past that property's whole value,
                        // including nested objects or arrays.
                        reader.Skip();
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Called with the reader on the property name, and must return true only after consuming
        /// the value. Example: {"message":"ok","errors":[{"error":"bad","code":"E1"}]} yields an
        /// Info message "ok" and an Error message "bad" with Key "E1", and Success stays true.
        /// </summary>
        protected virtual bool ReadProperty(
            ref Utf8JsonReader reader,
            T response,
            string propertyName,
            JsonSerializerOptions options)
        {
            Throw.IfNull(response, nameof(response));

            switch (propertyName)
            {
                case "message":
                    {
                        // Moves from the property name to its value; a non-string value token
                        // makes GetString throw.
                        reader.Read();
                        AddMessage(MessageType.Info, reader.GetString()!, response);
                        return true;
                    }
                case ErrorPropertyName:
                    {
                        reader.Read();
                        AddMessage(MessageType.Error, reader.GetString()!, response);
                        response.Success = false;
                        return true;
                    }
                case ErrorsPropertyName:
                    {
                        // Moves onto StartArray; ReadErrors then reads up to the matching
                        // EndArray.
                        reader.Read();
                        ReadErrors(ref reader, response.Messages);
                        return true;
                    }
            }

            return false;
        }

        public override void Write(
            Utf8JsonWriter writer,
            T? value,
            JsonSerializerOptions options)
        {
            Throw.IfNull(writer, nameof(writer));
            Throw.IfNull(value, nameof(value));
            
            writer.WriteStartObject();
            // Subclasses override WriteCore to add their own properties between the braces.
            WriteCore(writer, value, options);
            writer.WriteEndObject();
        }

        protected virtual void WriteCore(
            Utf8JsonWriter writer,
            T value,
            JsonSerializerOptions options)
        {
            Throw.IfNull(writer, nameof(writer));
            Throw.IfNull(value, nameof(value));

            // With no messages, the base writes nothing and the output is an empty object.
            if (value.Messages.Count == 0)
            {
                return;
            }

            WriteErrorMessages(writer, value);
        }

        private static void AddMessage(MessageType messageType, string text, T response, string? code = null)
        {
            ((Response)response).Messages.Add(new Message
            {
                MessageType = messageType,
                Text = text,
                Key = code
            });
        }

        private static void WriteErrorMessages(Utf8JsonWriter writer, JsonResponse value)
        {
            // Keyed errors are collected first so they can be written as one "errors" array after
            // the single-value properties. Messages whose type is neither Info nor Error are not
            // written.
            var errorMessages = new List<Message>();
            foreach (var message in value.Messages)
            {
                if (message.MessageType == MessageType.Info)
                {
                    writer.WriteString("message", message.Text);
                }
                else if (message.MessageType == MessageType.Error)
                {
                    if(!message.HasNoKey)
                    {
                        errorMessages.Add(message);
                    }
                    else
                    {
                        writer.WriteString(ErrorPropertyName, message.Text);
                    }
                }
            }

            WriteErrors(writer, errorMessages);
        }

        private static void ReadErrors(
            ref Utf8JsonReader reader,
            Collection<Message> messages)
        {
            // Each object in the array goes to ReadError, which stops on that object's EndObject;
            // this loop ends at EndArray.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.StartObject)
                {
                    var message = ReadError(ref reader);
                    if (message != null)
                    {
                        messages.Add(message);
                    }
                }
                if (reader.TokenType == JsonTokenType.EndArray)
                {
                    break;
                }
            }
        }

        private static Message? ReadError(ref Utf8JsonReader reader)
        {
            // Created on the first token read, so ReadError returns null only when the reader runs
            // out of data. Property names other than "error" and "code" are ignored.
            Message? message = null;
            while (reader.Read())
            {
                if(message is null)
                {
                    message = new Message
                    {
                        MessageType = MessageType.Error
                    };
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    switch (reader.GetString())
                    {
                        case ErrorPropertyName:
                            {
                                reader.Read();
                                message.Text = reader.GetString()!;
                                break;
                            }
                        case CodePropertyName:
                            {
                                reader.Read();
                                message.Key = reader.GetString()!;
                                break;
                            }
                    }
                }
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }
            }

            return message;
        }

        private static void WriteErrors(
            Utf8JsonWriter writer,
            List<Message> messages)
        {
            Throw.IfNull(messages, nameof(messages));
            Throw.IfNull(writer, nameof(writer));

            if (messages.Count == 0)
            {
                return;
            }

            writer.WriteStartArray(ErrorsPropertyName);
            foreach (var message in messages)
            {
                writer.WriteStartObject();
                writer.WriteString(ErrorPropertyName, message.Text);
                // "code" is left out when Key is null, just as ReadError leaves Key null when
                // "code" is absent.
                if (message.Key != null)
                {
                    writer.WriteString(CodePropertyName, message.Key);
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
    }
}
