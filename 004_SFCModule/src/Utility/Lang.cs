/*
 * Keeps one shared language setting and a table that maps Chinese phrases to English ones. Callers
 * pass Chinese text to Tr and get back either that text or its English entry. Init fills the table
 * through Add. Nation picks the language and also sets the current thread's UI culture. All state
 * is static, so Tr only translates once the table is filled and Nation has been set to something
 * other than Chinese.
 */
using System.Collections.Generic;

namespace SFCModule.Utility
{
	/// <summary>
	/// 用于实时切换语言系统
	/// </summary>
	public class Lang
	{
		/// <summary>
		/// 当前国家代码信息
		/// </summary>
		private static string m_nation = N_ZH;
		
		/// <summary>
		/// 中文国家代码
		/// </summary>
		public const string N_ZH = "zh-CHS";
	
		/// <summary>
		/// 英国国家代码
		/// </summary>
		public const string N_EN = "en";

		/// <summary>
		/// 获取或设置当前使用的国家代码
		/// </summary>
		public static string Nation{
			get {
				return m_nation;
			}
			set
			{
				// Only the first two letters count, so "zh-TW" and "zh-CHS" both become zh-CHS and
				// anything else becomes en; a null or one-letter value throws from Substring.
				if(value.Substring(0, 2) == N_ZH.Substring(0, 2))
				{
					m_nation = N_ZH;
				}else{
					m_nation = N_EN;
				}
    			// Only the calling thread's UI culture changes here; other threads keep theirs.
    			System.Threading.Thread.CurrentThread.CurrentUICulture 	= new System.Globalization.CultureInfo(Nation);
			}
		}
		/// <summary>
		/// 添加一组语言翻译
		/// </summary>
		/// <param name="zh">中文原话</param>
		/// <param name="en">英文翻译</param>
		public static void Add(string zh, string en){
			// A repeated Chinese key is ignored, so the first translation added wins.
			if (m_dict.ContainsKey(zh)) return;
			m_dict.Add(zh, en);
		}
		/// <summary>
		/// 添加一组语言翻译
		/// </summary>
		/// <param name="zh_en">一组语言数组变量</param>
		public static void Add(string[] zh_en){
			// The array is read as Chinese/English pairs, so an odd length fails at i+1 on the
			// last item; the method returns at the first key already present and skips the pairs
			// after it.
			for (int i = 0; i < zh_en.Length; i+=2) {
				if (m_dict.ContainsKey(zh_en[i])) return;
				m_dict.Add(zh_en[i], zh_en[i+1]);
			}
		}
		/// <summary>
		/// 翻译一句话，若识别不出则返回原字符串
		/// </summary>
		/// <param name="zh">要翻译的字符串</param>
		/// <returns></returns>
		public static string Tr(string zh){
			// In Chinese mode the key itself is the text to show, so the table is not consulted.
			if (Nation == N_ZH) return zh;
			
			string ret;
			bool find = m_dict.TryGetValue(zh, out ret);
			if (!find) ret = zh;
			return ret;
		}
		/// <summary>
		/// 默认加载的语言翻译
		/// </summary>
		public static void Init(){
			Add(new string[]{
			      "规则检查通过", "Pass Rules Check ",
			      "错误的分支结构", "wrong branch structure ",
			      "存在孤立节点", "Isolated node",
			      "判断节点没有与其他节点间隔排列", "The judgment node is not aligned with the other nodes",
			      "缺少跳转节点", "Missing jump node",
			      "分支只能有一侧有多个节点", "A branch can only have multiple nodes on one side",
			      "错误的分支连接模式", "The wrong branch connection mode",
			      "存在相同的节点编号", "The same node number exists",
			      "跳转节点指向的流程编号不存在", "The process number that the jump node points does not exist",
			      "两个分支之间必须存在节点", "Nodes must exist between the two branches",
			      "分支必须在同一行", "The branch must be in the same row",
			      "必须在分支结构中增加分支","Branches must be added to the branch structure",
			      "必须在分支结构中减少分支","Branches must be removed in the branch structure",
			      "设置节点编号发生异常","Sets the node number to have an exception",
			      "不能只选择一个单元格来创建分支", "can't select one cell to create branch",
			      "未知的分支类型","undefine branch type",
			      "未知的节点类型","undefine node type",
			      "不同类型的分支不能合并","different branch can't merge",
			      "存在多个开始节点", "Has Multiple Start Nodes",
			      "标号已存在，无法完成修改", "The label already exists,cannot be modified",
			      "是否同时粘贴所复制步的梯形图段？", "Paste the ladder sections of the copied steps as well?",
			      "粘贴", "Paste"
				});
		}
		
		/// <summary>
		/// 存储翻译信息字典
		/// </summary>
		private static Dictionary<string, string> m_dict = new Dictionary<string, string>();
	}
}
