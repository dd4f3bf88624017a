/*
 * Turns manifest JSON into a KeyLinkManifest and back, running KeyLinkManifestValidator in both
 * directions. Deserialize rejects blank text, lets Json.NET enforce the Required.Always
 * attributes, then validates. Serialize validates first, so an invalid manifest is never written
 * out. Validation goes top-down: schema version, application fields, then each action and its
 * gesture, and it stops at the first failure. Most failures throw InvalidDataException; an
 * unsupported schema version throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace KeyLink.Protocol.Manifest
{
    public sealed class KeyLinkManifestSerializer
    {
        /// <summary>
        /// Both directions share these settings, so output is indented and input follows the same
        /// parsing rules.
        /// </summary>
        private readonly JsonSerializerSettings _settings;

        public KeyLinkManifestSerializer()
        {
            // Unknown JSON properties are ignored. Any non-whitespace content after the root
            // object makes deserialization throw.
            _settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                DateParseHandling = DateParseHandling.None,
                CheckAdditionalContent = true
            };
        }

        public KeyLinkManifest Deserialize(string json)
        {
            // Blank or whitespace-only text throws ArgumentException before Json.NET runs.
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("JSON cannot be empty.", nameof(json));

            // Missing or null required properties throw JsonSerializationException here, before
            // validation starts. The literal null yields null, which Validate then rejects.
            var manifest = JsonConvert.DeserializeObject<KeyLinkManifest>(json, _settings);
            KeyLinkManifestValidator.Validate(manifest);

            return manifest;
        }

        public string Serialize(KeyLinkManifest manifest)
        {
            // A manifest that fails validation throws here and produces no JSON.
            KeyLinkManifestValidator.Validate(manifest);
            return JsonConvert.SerializeObject(manifest, _settings);
        }
    }

    /// <summary>
    /// Enforces the rules the JSON attributes cannot express: schema version, ID format, allowed
    /// scopes and modifiers, unique IDs, and gesture consistency.
    /// </summary>
    internal static class KeyLinkManifestValidator
    {
        /// <summary>
        /// IDs are 1 to 128 characters of ASCII letters, digits, dot, underscore or hyphen. For
        /// example, "my-app.v2" passes and "my app" fails; \z, unlike $, also refuses a final
        /// newline.
        /// </summary>
        private static readonly Regex IdRegex =
            new Regex(@"^[a-zA-Z0-9._-]{1,128}\z", RegexOptions.Compiled);
        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "control" and "CTRL" are rejected; only
        /// these exact spellings pass.
        /// </summary>
        private static readonly HashSet<string> AllowedModifiers =
            new HashSet<string>(StringComparer.Ordinal)
            {
                "Control",
                "Shift",
                "Alt",
                "Windows"
            };

        public static void Validate(KeyLinkManifest manifest)
        {
            if (manifest == null)
                throw new InvalidDataException("Manifest is null.");

            // Only version 1 passes. Any other value, including 0 or 2, throws
            // NotSupportedException rather than InvalidDataException.
            if (manifest.SchemaVersion != 1)
            {
                throw new NotSupportedException(
                    "Unsupported manifest schema version: " + manifest.SchemaVersion + ".");
            }

            ValidateApplication(manifest);
            ValidateActions(manifest);
        }

        private static void ValidateApplication(KeyLinkManifest manifest)
        {
            // The blank check runs before the regex so that an empty or whitespace ID gets the
            // clearer "required" message.
            if (string.IsNullOrWhiteSpace(manifest.ApplicationId))
                throw new InvalidDataException("ApplicationId is required.");

            if (!IdRegex.IsMatch(manifest.ApplicationId))
            {
                throw new InvalidDataException(
                    "ApplicationId contains invalid characters or has an invalid length.");
            }

            if (string.IsNullOrWhiteSpace(manifest.ApplicationName))
                throw new InvalidDataException("ApplicationName is required.");

            if (string.IsNullOrWhiteSpace(manifest.ApplicationVersion))
                throw new InvalidDataException("ApplicationVersion is required.");
        }

        /// <summary>
        /// An empty action list passes; only a null list is rejected.
        /// </summary>
        private static void ValidateActions(KeyLinkManifest manifest)
        {
            if (manifest.Actions == null)
                throw new InvalidDataException("Actions collection is null.");

            // IDs are compared case-insensitively, so "Open" and "open" are duplicates even though
            // the regex accepts both.
            var actionIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (KeyLinkManifestAction action in manifest.Actions)
            {
                // Each action is validated before its ID is added, so a null action or a bad ID
                // throws its own message before the duplicate check.
                ValidateAction(action);

                if (!actionIds.Add(action.Id))
                {
                    throw new InvalidDataException(
                        "Duplicate action ID: " + action.Id + ".");
                }
            }
        }

        private static void ValidateAction(KeyLinkManifestAction action)
        {
            if (action == null)
                throw new InvalidDataException("Action cannot be null.");

            if (string.IsNullOrWhiteSpace(action.Id))
                throw new InvalidDataException("Action ID is required.");

            if (!IdRegex.IsMatch(action.Id))
            {
                throw new InvalidDataException(
                    "Action ID contains invalid characters or has an invalid length: " +
                    action.Id + ".");
            }

            if (string.IsNullOrWhiteSpace(action.Name))
            {
                throw new InvalidDataException(
                    "Action name is required: " + action.Id + ".");
            }

            if (string.IsNullOrWhiteSpace(action.Scope))
            {
                throw new InvalidDataException(
                    "Action scope is required: " + action.Id + ".");
            }

            // The scope must match "Global" or "Local" exactly; "global" fails.
            if (!string.Equals(
                    action.Scope,
                    "Global",
                    StringComparison.Ordinal) &&
                !string.Equals(
                    action.Scope,
                    "Local",
                    StringComparison.Ordinal))
            {
                throw new InvalidDataException(
                    "Invalid action scope: " + action.Scope + ".");
            }

            // The action ID is passed along only so gesture errors can name the action.
            ValidateGesture(
                action.Id,
                action.DefaultGesture);
        }

        private static void ValidateGesture(
            string actionId,
            KeyLinkManifestGesture gesture)
        {
            if (gesture == null)
            {
                throw new InvalidDataException(
                    "Default gesture is required for action: " + actionId + ".");
            }

            if (gesture.Modifiers == null)
            {
                throw new InvalidDataException(
                    "Gesture modifiers collection is null: " + actionId + ".");
            }

            // The allowed range is 0 to 65535 inclusive, so 70000 or -1 throws.
            if (gesture.VirtualKeyCode < 0 || gesture.VirtualKeyCode > ushort.MaxValue)
            {
                throw new InvalidDataException(
                    "VirtualKeyCode is outside the supported range: " + actionId + ".");
            }

            var modifiers = new HashSet<string>(StringComparer.Ordinal);

            // Each name must be non-blank and in AllowedModifiers. Repeats are rejected, so
            // ["Shift", "Shift"] fails on the second entry.
            foreach (string modifier in gesture.Modifiers)
            {
                if (string.IsNullOrWhiteSpace(modifier) ||
                    !AllowedModifiers.Contains(modifier))
                {
                    throw new InvalidDataException(
                        "Unknown gesture modifier in action: " + actionId + ".");
                }

                if (!modifiers.Add(modifier))
                {
                    throw new InvalidDataException(
                        "Duplicate gesture modifier in action: " + actionId + ".");
                }
            }

            // A key code of 0 means an empty gesture. 0 with no modifiers passes, while 0 with
            // ["Control"] throws.
            if (gesture.VirtualKeyCode == 0 && gesture.Modifiers.Count > 0)
            {
                throw new InvalidDataException(
                    "An empty gesture cannot contain modifiers: " + actionId + ".");
            }
        }
    }
}
