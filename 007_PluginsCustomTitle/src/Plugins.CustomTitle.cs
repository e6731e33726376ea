/*
 * Works out a document group and name for a tracked window from its title, using tab-separated
 * rules read from a local and a common rules file. GetDocument first checks a recent-file cache.
 * On a miss, it tries each rule whose process name matches, pulling the group and name out by
 * regex capture or by a replacement template. If the jump-list retriever is enabled it may find
 * the real file path; otherwise the result is cached at once. Rules load lazily under a single
 * lock, and a watcher on the local file clears them so the next call rereads both files.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Logging;
using System.Text;
using Finkit.ManicTime.Shared.Helpers;

namespace Plugins.CustomTitle
{
	[DocumentRetreiver(DocumentCacheOption = default(DocumentCacheOption), CallOrder = 11)]
	public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
	{
		/// <summary>
		/// One parsed rules line; the two condition fields are regex replacement templates, not
		/// boolean tests.
		/// </summary>
		private class RuleEntry
		{
			public string ProcessName { get; set; }
			public string GroupPattern { get; set; }
			public string GroupCondition { get; set; }
			public string NamePattern { get; set; }
			public string NameCondition { get; set; }

		}

		private readonly string m_CommonRulesDir;
		private readonly string m_LocalRulesDir;
		private readonly JumpListRecentFileRetriever m_JumpListRecentFileRetriever;
		private readonly RecentFileCache m_RecentFileCache;
		private CustomTitleFileWatcher m_FileWatcher;
		private string m_FilePathLocal;
		private string m_FilePathCommon;
		private RuleEntry[] m_Rules;

		/// <summary>
		/// The first read also starts the watcher on the local file, so watching begins only once
		/// rules are first needed.
		/// </summary>
		private string m_FilePathLocalCached
		{
			get
			{
				if (m_FilePathLocal == null)
				{
					m_FilePathLocal = GetLocalRulesFilePath();
					CreateCustomTitleFileWatcher();
				}

				return m_FilePathLocal;
			}
		}
		
		private string m_FilePathCommonCached => m_FilePathCommon ?? (m_FilePathCommon = GetCommonRulesFilePath());


		private RuleEntry[] m_RulesCached
		{
			get
			{
				if (m_Rules == null)
				{
					// Local rules come first, so they are tried before common ones; RuleEntry has
					// no equality override, so Union drops no duplicate lines.
					m_Rules = GetRules(m_FilePathLocalCached).Union(GetRules(m_FilePathCommonCached)).ToArray();
				}

				return m_Rules;
			}
		}

		public string GetCommonRulesFilePath()
		{
			return Path.Combine(m_CommonRulesDir, "CustomTitle.txt");
		}

		public string GetLocalRulesFilePath()
		{
			return Path.Combine(m_LocalRulesDir, "CustomTitle.txt");
		}

		private readonly object m_LockObject = new object();


		public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
		{
			m_CommonRulesDir = commonRulesDir;
			m_LocalRulesDir = localRulesDir;
			m_JumpListRecentFileRetriever = jumpListRecentFileRetriever;
			m_RecentFileCache = new RecentFileCache();
		}


		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			lock (m_LockObject)
			{
				if (m_RulesCached != null)
				{
					// A cache hit skips rule matching entirely.
					var cachedDocument = m_RecentFileCache.GetOrClearFromCache(application);
					if (cachedDocument != null)
						return cachedDocument;

					// Rules are tried in order, and the first one giving a non-empty group wins.
					foreach (var rule in m_RulesCached.Where(rule => string.Equals(application.ProcessName, rule.ProcessName, StringComparison.OrdinalIgnoreCase)))
					{
						string groupName = "";
						string name = "";

						if (rule.GroupCondition != null)
						{
							// With a condition, the rule is skipped when its pattern does not
							// match the title.
							if (!GetString(application.WindowTitle, rule.GroupPattern, rule.GroupCondition, out groupName))
								continue;
						}
						else
						{
							// Without a condition, the first non-empty trimmed capture is used:
							// pattern "(.*) - (.*)" on title " - Foo" skips the empty group 1 and
							// takes "Foo".
							var match = Regex.Match(application.WindowTitle, rule.GroupPattern);
							if (match.Success && match.Groups.Count > 1)
							{
								for (int i = 1; i < match.Groups.Count; i++)
								{
									groupName = match.Groups[i].ToString().Trim();
									if (!string.IsNullOrEmpty(groupName))
										break;
								}
							}
						}

						// With no name pattern, the name is the same as the group.
						if (rule.NamePattern != null)
						{
							if (rule.NameCondition != null)
							{
								if (!GetString(application.WindowTitle, rule.NamePattern, rule.NameCondition, out name))
									continue;
							}
							else
							{
								var match = Regex.Match(application.WindowTitle, rule.NamePattern);
								if (match.Success && match.Groups.Count > 1)
								{
									for (int i = 1; i < match.Groups.Count; i++)
									{
										name = match.Groups[i].ToString().Trim();
										if (!string.IsNullOrEmpty(name))
											break;
									}
								}
							}
						}
						else
							name = groupName;

						// An empty group means this rule produced nothing, so the loop moves on to
						// the next rule.
						if (!string.IsNullOrEmpty(groupName))
						{
							// We can obtain the actual file path from the JumpList (if it is enabled),
							// it means that the found file has been opened recently.
							// If not and we don't yet know where the file is, call GetDocument(application) again.
							DocumentInfo documentInfo;
							if (m_JumpListRecentFileRetriever.IsEnabled)
							{
								var (filePath, recentFileRetrieved) = m_JumpListRecentFileRetriever.GetRecentFilePathDocument(groupName, application.ProcessId.Value);
								documentInfo = new DocumentInfo
								{
									DocumentGroupName = groupName,
									DocumentName = filePath ?? name,
									DocumentType = "File"
								};
								// Nothing is cached until retrieval has completed, so a later call
								// asks the jump list again.
								if (recentFileRetrieved)
								{
									// While the file path is unknown, cache only once the retries are exhausted.
									if (filePath != null || m_RecentFileCache.CheckJumpListFileRetryExceeded(true))
										m_RecentFileCache.Cache(application, documentInfo);
								}
							}
							else
							{
								documentInfo = new DocumentInfo {DocumentGroupName = groupName, DocumentName = name, DocumentType = "File"};
								m_RecentFileCache.Cache(application, documentInfo);
							}

							return documentInfo;
						}
					}
				}
				return null;
			}
		}


		/// <summary>
		/// Replaces every match in the title with the template expanded by Match.Result and keeps
		/// unmatched text; for example, title "a.txt - Editor" with pattern "(.*) - Editor" and
		/// template "$1" gives "a.txt". Returns false when nothing matched.
		/// </summary>
		bool GetString(string windowTitle, string pattern, string template, out string str)
		{
			int replaceCount = 0;
			str = Regex.Replace(windowTitle, pattern, m =>
			{
				replaceCount++;
				return m.Result(template);
			});
			return replaceCount > 0;
		}

		public void Dispose()
		{
			lock (m_LockObject)
			{
				DestroyCustomTitleFileWatcher();
			}
		}

		#region Custom Title rules file watcher

		/// <summary>
		/// The old watcher is removed first so that only one handler stays subscribed; on failure
		/// the error is logged and rules are simply not reloaded on change.
		/// </summary>
		private void CreateCustomTitleFileWatcher()
		{
			try
			{
				DestroyCustomTitleFileWatcher();
				m_FileWatcher = new CustomTitleFileWatcher(m_FilePathLocalCached);
				m_FileWatcher.Changed += CustomTitleFileWatcher_Changed;
				m_FileWatcher.Start();
			}
			catch (Exception error)
			{
				ApplicationLog.WriteError(error);
			}
		}

		private void DestroyCustomTitleFileWatcher()
		{
			if (m_FileWatcher != null)
			{
				m_FileWatcher.Changed -= CustomTitleFileWatcher_Changed;
				m_FileWatcher.Stop();
				m_FileWatcher = null;
			}
		}

		/// <summary>
		/// Clears the rules under the shared lock so that the next GetDocument rebuilds them from
		/// both files.
		/// </summary>
		void CustomTitleFileWatcher_Changed(object sender, EventArgs e)
		{
			lock (m_LockObject)
			{
				m_Rules = null;
			}
		}

		#endregion

		static RuleEntry[] GetRules(string filePath)
		{
			try
			{
				string text = "";
				IOHelper.PerformIOActionWithRetry(() =>
				{
					if (File.Exists(filePath))
						text = File.ReadAllText(filePath, Encoding.UTF8);
				});

				// Lines starting with "#" are dropped, as are lines with no tab after the first
				// character. Column 0 is the process, 1 the group pattern, 4 the name pattern, 6
				// the group condition and 7 the name condition; other columns are not read. A
				// missing file leaves text empty, so it yields no rules.
				return text.Split(new [] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
					.Where(s => s.StartsWith("#") == false && s.IndexOfAny(new[] { '\t' }) > 0)
					.Select(s =>
					{
						var values = s.Split('\t');
						return new RuleEntry
						{
							ProcessName = values[0].Trim(),
							GroupPattern = values[1].Trim(),
							NamePattern = GetPart(values, 4),
							GroupCondition = GetPart(values, 6),
							NameCondition = GetPart(values, 7)
						};
					}).ToArray();
			}
			catch (Exception error)
			{
				// Any read or parse failure yields an empty rule set instead of throwing.
				ApplicationLog.WriteError(error);
				return new RuleEntry[0];
			}
		}

		/// <summary>
		/// Returns the trimmed column, or null when it is absent or blank, so blank columns act
		/// like missing ones.
		/// </summary>
		internal static string GetPart(string[] values, int index)
		{
			if (values.Length > index)
			{
				string result = values[index];
				return result != null && (result = result.Trim()).Length > 0 ? result : null;
			}

			return null;
		}
	}
}
