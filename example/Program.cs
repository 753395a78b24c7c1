// TBlib's example: logs in, lists a forum, reads its first thread, replies to it and reads the reply back.
// Usage: example [user] [password]   (defaults: the stand-in's user tester / pass123)
using System;
using System.Text.RegularExpressions;
using TBlib;

string un = args.Length > 0 ? args[0] : "tester";
string pw = args.Length > 1 ? args[1] : "pass123";
const string forum = "csharp";

// The result is split on "||": field 0 is a status where "0" means success, field 1 is the BDUSS
// that every later call uses, and field 2 is the error text.
string[] login = Tieba.Androidlogin(un, pw).Split("||");
if (login[0] != "0")
{
    Console.WriteLine("登录失败：" + login[2]);
    return 1;
}
string bduss = login[1];
Console.WriteLine("已登录：" + Tieba.GetName(bduss));

string likenum = "", threadnum = "", info = "", is_sign = "", is_like = "", maxpage = "", head = "";
string[] title = null, tid = null, author = null, content = null, times = null;
// On failure the title array carries the error words, which is why the failure branch prints it.
if (!Tieba.threadlist(bduss, forum, "1", ref likenum, ref threadnum, ref info, ref is_sign, ref is_like, ref title, ref tid, ref author, ref content, ref times, ref maxpage, ref head))
{
    Console.WriteLine("读取失败：" + string.Join(" ", title ?? new string[0]));
    return 1;
}
Console.WriteLine($"{forum}吧（{info}）：{likenum} 位会员，{threadnum} 个主题");
for (int i = 0; i < tid.Length; i++) Console.WriteLine($"  {tid[i]}  {title[i]}  —— {author[i]}");

void Read(string page)
{
    string tbs = "", titlename = "";
    string[] text = null, name = null, pid = null, leave = null, time = null, portrait = null, floor = null;
    // tidlist overwrites maxpage by ref with this thread's page count. After the first Read,
    // maxpage is therefore the thread's last page, not the forum's.
    Tieba.tidlist(bduss, tid[0], page, ref maxpage, ref tbs, ref titlename, ref text, ref name, ref pid, ref leave, ref time, ref portrait, false, ref floor, "", false);
    Console.WriteLine($"《{titlename}》第 {page} 页：");
    // Removes HTML tags from the post text before it is printed.
    for (int i = 0; i < floor.Length; i++) Console.WriteLine($"  {floor[i]}楼 {name[i]}：{Regex.Replace(text[i], "<[^>]*>", "").Trim()}");
}

Read("1");
Tieba.ClientPostAdd(bduss, forum, tid[0], "来自 TBlib 示例的回复", out _, out _, out _, out string errmsg, out string errcode);
Console.WriteLine(errcode == "0" ? "回复成功" : $"回复失败：{errcode} {errmsg}");
// Reads the page that was last when page 1 was read, where the new reply is expected.
Read(maxpage);
return errcode == "0" ? 0 : 1;
