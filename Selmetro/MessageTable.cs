/*
 * Supplies the game's display text in Japanese and English. Menu labels, prompts and storage
 * messages are read through static properties that check MyGame.Instance.isJapanese on every read
 * and return the matching language. Stage dialogue and stage names are stored in the dictionary M,
 * which starts empty and is filled by InitializeMessages. Each entry's key encodes its language,
 * level, stage and role. InitializeMessages must run before any lookup in M and must run only
 * once, because a second call fails on the first duplicate key. Title and credit text that does
 * not change with the language sits in plain static fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selmetro
{
    /// <summary>
    /// Static holder with no instance state. The only mutable shared state is M, the title and
    /// credit fields, and the language flag read from MyGame.Instance.
    /// </summary>
    static class MessageTable
    {
        #region Ready

        /// <summary>
        /// Single prompt string. Like every property in this region, it has only a getter and
        /// stores nothing, so the text is chosen again at each access.
        /// </summary>
        public static string push
        {
            get
            {
                // The test is negated, so English is returned whenever isJapanese is false and
                // Japanese only when it is true. A change to the flag shows on the next read with
                // no refresh step.
                if (!MyGame.Instance.isJapanese)
                {
                    return "Please press \"A\" button.";
                }
                return "Aボタンを押してください。";
            }
        }

        /// <summary>
        /// Six level labels in play order. By the level names and the region names in
        /// InitializeMessages, indexes 0 to 4 match the key prefixes t, b, i, a and s used in M.
        /// Index 0 is "Tutorial" with prefix t, and index 2 is "Intermidiate" with prefix i.
        /// </summary>
        public static string[] levelNames
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    // A new array is built on every read. A caller that changes an element affects
                    // only its own copy, and repeated reads in a draw loop allocate each time.
                    return new string[] { "Tutorial", "Begginer", "Intermidiate", "Advanced", "Super", "Underground" };
                }
                // Same length and order as the English array, so an index chosen in one language
                // names the same level in the other.
                return new string[] { "入門編", "初級編", "中級編", "上級編", "Ｓ級編", "裏界編" };
            }
        }

        /// <summary>
        /// Message for choosing an entry that the trial version does not allow.
        /// </summary>
        public static string trialNotSelect
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "Can't play in trial version";
                }
                return "体験版では選べません。";
            }
        }

        /// <summary>
        /// Four in-game menu entries. Both branches keep the same order, so index 0 is always the
        /// close entry and index 3 is always the return-to-title entry, whatever the language.
        /// </summary>
        public static string[] menuItems
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return new string[] { "Close Menu", "Settings", "Retry", "Back to the Title" };
                }
                return new string[] { "メニューを閉じる", "設定の変更/確認", "最初からやり直す", "タイトルに戻る" };
            }
        }

        /// <summary>
        /// Four settings entries. The first two are volume items and the last two are storage
        /// items. The English and Japanese arrays must keep the same length and order for
        /// index-based handling to mean the same thing in both languages.
        /// </summary>
        public static string[] settingItems
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return new string[] { "BGM Volume", "SE Volume", "Load from Storage", "Select Save Storage" };
                }
                return new string[] { "ＢＧＭボリューム", "効果音ボリューム", "ストレージから読み出す", "保存ストレージの選択" };
            }
        }

        /// <summary>
        /// Three-entry settings list. Its first two entries match settingItems word for word. Index
        /// 2 is a controller entry where settingItems has storage entries.
        /// </summary>
        public static string[] settingItemsAtGame
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return new string[] { "BGM Volume", "SE Volume", "Controller" };
                }
                return new string[] { "ＢＧＭボリューム", "効果音ボリューム", "コントローラー" };
            }
        }

        /// <summary>
        /// Trial title menu. Its first four entries are identical to titleMenuItems in both
        /// languages, and one extra purchase entry sits at index 4. An index from 0 to 3 therefore
        /// means the same choice in either list.
        /// </summary>
        public static string[] titleMenuItemsTrial
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return new string[] { "Stage Select", "Settings", "Information", "Quit Game", "Unlock Full Game" };
                }
                return new string[] { "ステージ選択", "設定の変更/確認", "情報表示", "ゲームの終了", "完全版の購入" };
            }
        }

        /// <summary>
        /// Full-version title menu with four entries, the trial list without its last item.
        /// </summary>
        public static string[] titleMenuItems
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return new string[] { "Stage Select", "Settings", "Information", "Quit Game" };
                }
                return new string[] { "ステージ選択", "設定の変更/確認", "情報表示", "ゲームの終了" };
            }
        }

        /// <summary>
        /// Two entries for the information submenu. Index 0 has the same text as the help property
        /// and as settingItemsAtGame[2].
        /// </summary>
        public static string[] titleInfoItems
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return new string[] { "Controller", "Credits" };
                }
                return new string[] { "コントローラー", "クレジット" };
            }
        }

        /// <summary>
        /// Sign-in prompt text, returned as a fixed string in each language.
        /// </summary>
        public static string pleaseSignedIn
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "Please sign in Xbox LIVE.";
                }
                return "Xbox LIVE にサインインして下さい。";
            }
        }

        /// <summary>
        /// Three mode labels, in the order move, push and ride, the same order in both languages.
        /// </summary>
        public static string[] actionMode
        { 
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return new string[] { "MOVE MODE", "PUSH MODE", "RIDE MODE" };
                }
                return new string[] { "移動モード", "玉押しモード", "玉乗りモード" };
            }
        }

        /// <summary>
        /// Only the label word is returned. No stage number is included, so any number has to be
        /// added to it separately.
        /// </summary>
        public static string stageStr
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "STAGE";
                }
                return "ステージ";
            }
        }

        /// <summary>
        /// Label word only, like stageStr. It carries no count.
        /// </summary>
        public static string stepStr
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "STEPS";
                }
                return "ステップ";
            }
        }

        /// <summary>
        /// Same text as titleInfoItems[0] in each language. Editing one does not update the other.
        /// </summary>
        public static string help
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "Controller";
                }
                return "コントローラー";
            }
        }

        /// <summary>
        /// Status text for a save in progress.
        /// </summary>
        public static string storageSaving
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "Now saving...";
                }
                return "セーブ中…";
            }
        }

        /// <summary>
        /// Text for a missing save file.
        /// </summary>
        public static string storageFileNotFound
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "Data not found.";
                }
                return "データがありません。";
            }
        }

        /// <summary>
        /// Text for a failed write.
        /// </summary>
        public static string storageWriteError
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "Save failed.";
                }
                return "データの保存に失敗しました。";
            }
        }

        /// <summary>
        /// The two languages say different things here. The English text asks the player to choose
        /// a device, while the Japanese text states that none is selected.
        /// </summary>
        public static string storageNotSelected
        {
            get
            {
                if (!MyGame.Instance.isJapanese)
                {
                    return "Select the Storage Device.";
                }
                return "ストレージが選択されていません。";
            }
        }
        #endregion

        /// <summary>
        /// Public, static and mutable, and empty until InitializeMessages runs. It uses the default
        /// string comparer, which is case-sensitive, so "clear" and "Clear" are separate keys. That
        /// difference in letter case is how the code keeps Japanese and English apart.
        /// </summary>
        static public Dictionary<string, string> M = new Dictionary<string, string>();

        /// <summary>
        /// Fills M with Dictionary.Add. Add throws ArgumentException on a key that already exists,
        /// so a second call fails at the first key, "clear", and leaves the entries from the first
        /// call in place. Any new key must also be unique across both languages and all levels.
        /// </summary>
        static public void InitializeMessages()
        {
            #region 日本語メッセージ
            #region バトル時メッセージ

            // Three variants of the clear line. The first has no digit and the others end in 2 and
            // 3, so a key for variant n is "clear" alone for n = 1 and "clear" + n otherwise.
            M.Add("clear", "やった～！ クリアー！");
            M.Add("clear2", "よっしゃー！ クリアー！");
            M.Add("clear3", "ナイス！ クリアー！");

            // English counterparts use the same words with a capital first letter. "Clear2" is the
            // English version of "clear2".
            M.Add("Clear", "Yeah, you made it!");
            M.Add("Clear2", "All right! You made it!");
            M.Add("Clear3", "Yeah, you solved it!");


            // Only one "next" line exists in each language, with no numbered variants.
            M.Add("next", "次のステージにいっちゃうよー！");

            M.Add("Next", "Let's move on to the next stage.");


            // Two give-up variants, named like the clear lines: "giveup" and "giveup2".
            M.Add("giveup", "あ゛～もうダメね。ちょっと休もう。");
            M.Add("giveup2", "疲れちゃったわね。一息入れよう。");

            // The English give-up lines contain "\n", which splits each message into two lines.
            // The Japanese lines are single-line.
            M.Add("Giveup", "Oops! That's a fail ... \nLet's break for a minute.");
            M.Add("Giveup2", "Uh-oh, you blew that one ... \nLet's break for a minute.");


            #endregion

            #region 入門編


            // Tutorial dialogue key scheme: t, then the stage number, then _1, _2 and so on for
            // lines shown in order at the start of the stage. Stage 1 has three such lines and no
            // _c line.
            M.Add("t1_1", "やあやあ、来たわね、新米さん。");
            M.Add("t1_2", "まずは操作方法を覚えてちょーだい！");
            M.Add("t1_3", "左スティックで移動するのね。\nまずは光ってる場所まで行ってみて。");


            // A _c1 suffix marks a line shown after clearing the stage, distinct from the numbered
            // opening lines. For example, "t2_1" and "t2_2" come before play and "t2_c1" comes
            // after.
            M.Add("t2_1", "今度はゴールが床の裏にあるわよ。");
            M.Add("t2_2", "床の端まで行くと\nクルってなるのよ、クルって！");

            M.Add("t2_c1", "クルってなるとなんか楽しくない？");


            M.Add("t3_1", "壁に向かって行ってもクルってなるわよ。\nどんな地形でもどんどんゴーよ。");

            M.Add("t3_c1", "壁でクルってなると\n自分が見えなくなりがちなのよね…");


            M.Add("t4_1", "クルってなって自分が見えなくなったら\nLBとRBボタンで視点を回せるのよ。");

            M.Add("t4_c1", "なんだか込み入ってるステージだったわね。");


            M.Add("t5_1", "もうどんな地形だって好きに\n動き回れるようになったはずよ。");

            M.Add("t5_c1", "さあ、いよいよ次は玉が出てくるわよ！");


            // Embedded "\n" characters set line breaks inside a single message. This one spans
            // three lines.
            M.Add("t6_1", "Aボタンを押しながら体当たりすれば\n玉が押せるわよ。\nゴールまで玉を押せばＯＫよ。");

            M.Add("t6_c1", "ちなみに間違って玉を押しちゃっても\nBACKボタンでやり直せるのよ。\n１度試してみて。");


            M.Add("t7_1", "全部の玉を移動して\nゴールに合わせればいいのね。");

            M.Add("t7_c1", "そうそう、どの玉をどのゴールに\n合わせてもダイジョーブだからね！");


            M.Add("t8_1", "押した先に床が無かったら落ちちゃうの。\nでもすぐ止まるから不思議。");

            M.Add("t8_c1", "この玉の動き重要だから\n絶対忘れないよーに！");


            M.Add("t9_1", "玉に飛び乗ることができるのよ。\n玉の上でもクルって移動できるの。");

            M.Add("t9_c1", "玉の上ですべって落ちちゃう\nことはないから安心ね。");


            // Stage 10 has two opening lines, _1 and _2, and one clear line.
            M.Add("t10_1", "玉の上でAボタンを押していれば\n玉乗り移動ができるわよ。");
            M.Add("t10_2", "矢印が今できるアクションを示してるのね。");

            // The last tutorial clear line. It points the player toward the b-prefixed Beginner
            // stages.
            M.Add("t10_c1", "入門編終了！\nいよいよ本番。初級編に行ってみよー！");


            #endregion

            #region 初級編

            // Beginner level uses prefix b with the same suffix scheme. Stage 1 opens with three
            // lines.
            M.Add("b1_1", "天地無法の不思議な世界へようこそ。");
            M.Add("b1_2", "散らばっちゃった「宝玉」を元の場所に\n戻さなくちゃだわ。");
            M.Add("b1_3", "急がないとなんか大変なことが起こる\n予感がしてるの！");

            M.Add("b1_c1", "私のいやな予感は外れたことはないから。\nいい予感も外れないけど！");


            // Stage 2 also has three opening lines. The number of lines differs from stage to
            // stage, so the keys cannot be assumed to stop at _1.
            M.Add("b2_1", "大きい玉が「宝玉」なの。\nキラキラしてるでしょ。");
            M.Add("b2_2", "この世界を支える強力なパワーを\n秘めているらしいわ。");
            M.Add("b2_3", "でも、ちゃんと正しい場所に\n置かないとダメみたい。");

            M.Add("b2_c1", "宝玉が正しい位置に戻るにつれて\n元の力を取り戻しつつあるわ。");


            M.Add("b3_1", "元々「宝玉」があった場所には\nまだかすかにエネルギーが残っていて\n明滅する光が見えるはずよ。");

            // Stage 3 has two clear lines, _c1 and _c2, read in order like the opening lines.
            M.Add("b3_c1", "明滅する宝玉は明日への\n希望の光なのよ。");
            M.Add("b3_c2", "…言ってて意味がよく分からないわ。");


            M.Add("b4_1", "向こう側に渡って\n玉を持ってこなくちゃだわ。");

            M.Add("b4_c1", "玉を押したり、玉乗りしたり、\nいろいろするのがキーポイントなのね。");


            M.Add("b5_1", "今何時？ ゆっくり急いで！");

            M.Add("b5_c1", "あわてないあわてない。\nひとやすみひとやすみ。");


            M.Add("b6_1", "階段を一歩ずつ登って…\nってそんなヒマないわよ！");

            M.Add("b6_c1", "まだまだ易しいわね。\n少しずつ難しくなるわよ。");


            M.Add("b7_1", "反対側にも玉があるわよ。\nまわりこんでみてみて。");

            M.Add("b7_c1", "ふぅー\nけっこう手間がかかるものね。");


            M.Add("b8_1", "離れ島に玉を持って行かないと\nいけない…のかな？");

            M.Add("b8_c1", "なるほど、やればできる！って感じね。");


            M.Add("b9_1", "浮いている玉を押すと…");

            M.Add("b9_c1", "浮いている玉は押すとまっすぐ進むのね。");


            M.Add("b10_1", "初級最後のステージね！ がんばって！");

            // Stage 10 has two clear lines, followed by a separate _e group.
            M.Add("b10_c1", "やったー！ 初級編クリアー！");
            M.Add("b10_c2", "次は中級編ね。はりきって行ってみよー！");

            // Four trial-ending lines, _e1 to _e4. They use their own suffix, so they can be shown
            // apart from the _c lines. The text tells the player the trial ends here.
            M.Add("b10_e1", "…と言いたいところだけど\n体験版だとここまでみたいね。");
            M.Add("b10_e2", "完全版を購入すれば中級編や\n上級編も遊べるようになるわよ。");
            M.Add("b10_e3", "この世界を救うにはあなたの\n力が必要だと思うのよね。");
            M.Add("b10_e4", "歯応えのある面が待ってるから\nまた来てね～");

            #endregion
            #endregion

            #region 英語メッセージ

            #region 入門編

            // English tutorial keys use a capital T. Otherwise they follow the Japanese numbering,
            // so changing the case of the first letter swaps the language. For example, "t6_c1"
            // and "T6_c1" hold the same line in the two languages.
            M.Add("T1_1", "Hey there, rookie.");
            M.Add("T1_2", "Let's see how this controller works.");
            M.Add("T1_3", "You use LEFT STICK to move. \nStart by moving yourself \nto the shining spot.");

            // In English, the stage 2 clear line sits right after its opening lines. Key order in
            // the code has no effect on lookups.
            M.Add("T2_1", "The goal is on the other side.");
            M.Add("T2_2", "When you go toward the edge of the floor, \nthe whole cube flips up. See?");
            M.Add("T2_c1", "It's pretty cool when it \nflips up like that, right?");


            M.Add("T3_1", "When you walk into a wall, \nit flips down to become the floor.\nIt's the same with any floor feature.");
            M.Add("T3_c1", "You went off the screen, did you notice? \nIt happens when the floor flips.");


            M.Add("T4_1", "To get back into the display after the flip,\ntap LB and RB to ROTATE THE CAMERA.");
            M.Add("T4_c1", "So, what do you think? \nWas that complicated enough for ya?");


            M.Add("T5_1", "I bet you're able to get \naround like a pro in no time.");
            M.Add("T5_c1", "Now, in the next stage, \nwe're going to see a ball.");


            M.Add("T6_1", "You can move the ball by pressing the \n\"A\" button, and put your weight into it.\nAnd you have to push the ball to the goal.");
            M.Add("T6_c1", "Remember, if you push the ball the wrong \nway, just tap \"BACK\" to undo the play.");


            M.Add("T7_1", "Your task is to get all \nthe balls to the goal.");
            M.Add("T7_c1", "That's it. Any ball can go in any goal.");


            M.Add("T8_1", "You'd think the ball would drop when \nyou push it off the edge of the floor,\nbut here it just stops.");
            M.Add("T8_c1", "It's super important to \nknow how these balls move.");


            M.Add("T9_1", "You can jump onto the ball, then move \naround just like you did on the floor.");
            M.Add("T9_c1", "You can't lose your balance and \nfall off the ball, so don't worry.");


            M.Add("T10_1", "As long as you keep pressing \nthe \"A\" button while you're on the ball,\nyou can keep riding it as easily as walking.");
            M.Add("T10_2", "Arrows are showing you the possible \ndirections you can go in.");
            M.Add("T10_c1", "That's it for the Tutorial. \nLet's play at Beginner Level.");


            #endregion

            #region 初級編

            // English Beginner keys use a capital B and mirror the Japanese b entries, including
            // the three opening lines of stages 1 and 2.
            M.Add("B1_1", "Welcome to the Enchanted World, \nwhere things turn upside down.");
            M.Add("B1_2", "Your mission is to put all the scattered \nballs back in their original places.");
            M.Add("B1_3", "But hurry! I've got a bad feeling that \nsomething terrible could happen.");
            M.Add("B1_c1", "When I get a bad feeling like this, it's \nnever wrong. And it's the same when \nI have a good feeling.");


            M.Add("B2_1", "In my world, we call those balls \"gemstones.\" \nSee how they glitter?");
            M.Add("B2_2", "Legend has it that these gems have \nthe power to hold up the world itself.");
            M.Add("B2_3", "But they only have this power when \nthey're put in exactly the right places.");
            M.Add("B2_c1", "As the gems get closer to their \noriginal positions, they start to \ntake on their original power.");


            // The missing space after "placed." is part of the stored text and will appear exactly
            // as written.
            M.Add("B3_1", "The energy still remains in the place where \nthe gems were originally placed.You should \nbe able to see the light flickering there.");
            M.Add("B3_c1", "If the legend is true, then that flickering \nlight represents our hope for tomorrow …");
            M.Add("B3_c2", "Well, sometimes I myself wonder whether\n I'm talking sense or not.");


            M.Add("B4_1", "You need to go to the other side \nand bring the ball back here.");
            M.Add("B4_c1", "Try pushing the ball, and riding it ... \nIt's crucial that you try different ways \nof doing things.");


            M.Add("B5_1", "What time is it now? \nYou've got to hurry, but don't rush it!");
            M.Add("B5_c1", "You're doing just fine. \nKeep going the way you are.");


            M.Add("B6_1", "Take one step at a time ... \nHey! We don't have time for that now!");
            M.Add("B6_c1", "This is still the easy stage. \nIt gets more difficult later on.");


            M.Add("B7_1", "There's another ball on the other side. \nTry going around it.");
            M.Add("B7_c1", "Whew! That was harder than it looked.");


            M.Add("B8_1", "You need to bring the ball to \nthat isolated island … I guess.");
            M.Add("B8_c1", "Good job. You can do anything \nif you really try.");

            M.Add("B9_1", "See what happens when you \npush a floating ball ...");
            M.Add("B9_c1", "I see. \nA floating one will move straight forward.");


            M.Add("B10_1", "This is the final stage of \nthe Beginner Level! Good luck!");
            M.Add("B10_c1", "You made it! \nYou made it through Beginner Level!");
            M.Add("B10_c2", "Next comes Intermediate Level. \nLet's do it!");

            // English trial-ending lines, four of them to match b10_e1 to b10_e4.
            M.Add("B10_e1", "But this is as far as you can \ngo in the trial version.");
            M.Add("B10_e2", "If you buy the complete version, \nyou can play the Intermediate and \nAdvanced Levels.");
            M.Add("B10_e3", "I think we're going to need your help \nto save our world.");
            M.Add("B10_e4", "It is going to be fun to play higher \nlevels, so hope to see you again!");
            #endregion

            #region 中級編、上級編
            // Intermediate Japanese keys use prefix i. Every stage here has one opening line and
            // at least one clear line, and stage 10 has two clear lines.
            M.Add("i1_1", "中級編をはじめるわよ。\n難易度はまだそこそこって感じかしら。");
            M.Add("i1_c1", "まだまだこんなとこで\n音を上げてちゃだめなんだからね。");

            M.Add("i2_1", "ゴールまでぐるっとひとまわり。");
            M.Add("i2_c1", "まわってまわってまわってまわ～る～");

            M.Add("i3_1", "タワーごと移動するのかしらね？");
            M.Add("i3_c1", "なるほど～ なかなかやるじゃない。");

            M.Add("i4_1", "玉しかないわ。どうなってるの？");
            M.Add("i4_c1", "玉乗りだけでなんとかなるものね。");

            M.Add("i5_1", "二階建てになってるみたい。\n上の階へ登る必要がありそうね。");
            M.Add("i5_c1", "二階からの見晴らしはサイコー！");

            M.Add("i6_1", "ゴールはどこかしら？\nまずはゴールを見つけるとこからね。");
            M.Add("i6_c1", "あんなに離れたところにも\n玉を持っていけるのね。");

            M.Add("i7_1", "すぐそこにゴールがあるけど\n簡単にはいかなそうね。");
            M.Add("i7_c1", "かなり遠回りが必要だったわね。\n疲れちゃったわ。");


            M.Add("i8_1", "なんかごちゃごちゃしてよくわかんなーい！");
            M.Add("i8_c1", "見た目ほどには難しくなかったみたいね。\nほっ、よかったよかった。");

            M.Add("i9_1", "昆虫の顔みたいに見えなくもなくない？");
            M.Add("i9_c1", "中級編も終わりが見えてきたわ。\n一気に行っちゃおー！");

            M.Add("i10_1", "いよいよ中級編も最後のステージ。\nここまで来れたなら楽勝楽勝！");
            M.Add("i10_c1", "よっしゃー！中級編クリアー！");
            M.Add("i10_c2", "次はさらに難しくなる上級編よ。\n気合とひらめきで乗り切るのよ！");

            // English Intermediate keys use a capital I, with the same suffixes as the i entries.
            M.Add("I1_1", "Let's start Intermediate Level. \nAt this level, things aren't too easy, \nnot too tough.");
            M.Add("I1_c1", "Did you think it was a tough stage? \nYou'll see more difficult stages later.");

            M.Add("I2_1", "Looks like you need to \ngo around to the goal.");
            M.Add("I2_c1", "Round and round and round we go!");

            M.Add("I3_1", "Seems like the tower itself moves.");
            M.Add("I3_c1", "Great job! You're pretty good.");

            M.Add("I4_1", "All I can see are the balls. \nIt's kind of bizarre.");
            M.Add("I4_c1", "I see that you're pretty good \nat riding these balls.");

            M.Add("I5_1", "Looks like it's two-stories. \nI guess you need to go upstairs.");
            M.Add("I5_c1", "The second floor has a fantastic view!");

            M.Add("I6_1", "Where's the goal? \nWe need to find it before anything else.");
            M.Add("I6_c1", "It's surprising that we were \nable to bring the ball that far.");

            M.Add("I7_1", "The goal is right there, \nbut it sure won't be that easy.");
            M.Add("I7_c1", "It was such a long way around to \nget to the goal. So exhausted.");

            M.Add("I8_1", "I give up. It looks too complicated. ");
            M.Add("I8_c1", "It wasn't as difficult as it looked like. \nWhew, you made it.");

            M.Add("I9_1", "It kind of looks like the face of an insect.");
            M.Add("I9_c1", "We're close to the end of \nthe Intermediate Level.");

            M.Add("I10_1", "It's the final stage of the Intermediate \nLevel. With your skill, this stage should be \na piece of cake.");
            M.Add("I10_c1", "You aced the Intermediate Level! \nIt's time to take on the Advanced Level.");
            M.Add("I10_c2", "Use your head and your guts, \nand let's do this!");

            // Advanced Japanese keys use prefix a. Stage 10 has only _c1, unlike the two clear
            // lines of i10.
            M.Add("a1_1", "ついに上級編スタート！\n一筋縄ではいかない面もあるかも。\n覚悟しといて！");
            M.Add("a1_c1", "心配しなくても大丈夫みたいね。\n慎重かつ大胆に攻めてほしいわ。");

            M.Add("a2_1", "渦巻いてるわね。\nまるで銀河のように。");
            M.Add("a2_c1", "同じパターンの繰り返しなら簡単ね。");

            M.Add("a3_1", "四角い枠の中に玉がたくさん。\n浮いている玉は扱いが難しいわね。");
            M.Add("a3_c1", "さすが上級。手ごわい面だったたわね。");

            M.Add("a4_1", "とっても足場が少ないかんじ。\nでもきっとなんとかなる！");
            M.Add("a4_c1", "なかなか難しかったけどなんとかなった！");

            M.Add("a5_1", "穴の中に閉じ込められてる！\nとりあえず穴からでなくちゃね。");
            M.Add("a5_c1", "外に出ちゃえばもう自由ね。\n穴も埋まっちゃったから\n落ちることもなくなったわ。");


            M.Add("a6_1", "ふむふむ、穴の中に玉を入れるわけね。");
            M.Add("a6_c1", "む、やるわね。\n見込んだだけのことはあるわ。");

            M.Add("a7_1", "分かれ道をどっちに進むか。\n実際それが問題よね～？");
            M.Add("a7_c1", "迷ったときは流れにまかせるのが一番！");

            M.Add("a8_1", "きゃー、はさまれてる～！ つぶれちゃう～！");
            M.Add("a8_c1", "そういえば箱は動かないんだから\nはさまれちゃうわけなかったわね。てへっ！");

            M.Add("a9_1", "二つのタワーを移動する…\nそんなことできるの？");
            M.Add("a9_c1", "すごい！\nさすがにそこまでは思いつかなかったわ。");

            M.Add("a10_1", "ついに最後のステージ！\nなんとか間に合っちゃうかも？！");
            M.Add("a10_c1", "いやっふ～！\nついに全ステージクリアーしちゃったわよ！");

            // English Advanced keys use a capital A and match the a entries one for one.
            M.Add("A1_1", "Now you're at the Advanced Level. \nIt's not going to be easy from here, \nso get yourself ready.");
            M.Add("A1_c1", "You're good at this level. Remember, \nyou have to be smart, but also bold.");

            M.Add("A2_1", "Looks like a swirling galaxy.");
            M.Add("A2_c1", "Repeating the same pattern of moves \nmakes it easier, doesn't it? ");

            M.Add("A3_1", "Can you see them? There are a lot \nof balls in the center. You know what? \nHandling those floating ones won't be easy.");
            M.Add("A3_c1", "This is why it's called \"Advanced\"\n-- a very tough stage.");

            M.Add("A4_1", "Not many footholds ... but you can do it.");
            M.Add("A4_c1", "It was difficult, but you made it through!");


            M.Add("A5_1", "You're trapped in the hole! \nGet out of there!");
            M.Add("A5_c1", "You're now free from the hole. \nIt's filled in, so you don't have to \nworry about it anymore.");


            M.Add("A6_1", "I see. Just put the ball into the hole.");
            M.Add("A6_c1", "Awesome! \nYou're as good as I thought you could be.");


            M.Add("A7_1", "Which way should we go …? \nThat's the question now.");
            M.Add("A7_c1", "When you're not sure where to go, \ngoing with the flow is the best way.");


            M.Add("A8_1", "You're stuck! \nYou're going to get crushed!");
            M.Add("A8_c1", "Oh yeah, I forgot. \nThe boxes don't move, so there's no \nway you'd end up getting crushed.");

            M.Add("A9_1", "Moving two towers? Is that doable?");
            M.Add("A9_c1", "Incredible! \nNever thought it was even possible.");


            M.Add("A10_1", "This is the last stage. \nMaybe we can make it in time.");
            M.Add("A10_c1", "Yessssss!! \nYou completely aced the whole stage!");

            #endregion

            #region Ｓ級編、裏界編
            // Super level uses prefix s. Stages 4 and 10 each have two clear lines, _c1 and _c2.
            M.Add("s1_1", "Ｓ級編にようこそ。\n隠しとこうと思ったけど\nとりあえず試してみるのもありかもね。");
            M.Add("s1_c1", "やってくれるじゃないの。\nこれは期待できるわね。");

            M.Add("s2_1", "玉の壁を移動するのね。\n簡単なのかな？");
            M.Add("s2_c1", "その調子その調子。");

            M.Add("s3_1", "すぐ近くだけど予想通り\n遠回りするハメになりそうよ。");
            M.Add("s3_c1", "やれやれ、お疲れさん。\n歩き疲れてヘトヘトね。");

            M.Add("s4_1", "浮いている玉をどうするか。\nそれが問題よね～");
            M.Add("s4_c1", "すごい！");
            M.Add("s4_c2", "やっぱ見込んだだけのことはあるわね。");

            M.Add("s5_1", "玉を一列に並べていこう。");
            M.Add("s5_c1", "やるじゃんかー！\nもうこのまま走り抜けちゃおう！");

            M.Add("s6_1", "やや、こんなトコロに豆の木が。\n何かあるかも。\nいっちょ登ってみよう。");
            M.Add("s6_c1", "ざ～んね～ん。\n豆の木を登っても何も無かったか。");

            M.Add("s7_1", "向こう側に渡らないとダメかしら？");
            M.Add("s7_c1", "お～～～そうか～。\nやっぱ渡ればなんとかなったわね。");

            M.Add("s8_1", "頭の上にある玉をどうしようか？");
            M.Add("s8_c1", "なるほどね～、頭は使いようね。");

            M.Add("s9_1", "遠くの玉を持ってこないといけないのね。");
            M.Add("s9_c1", "端から端まで玉乗りご苦労さん。");

            M.Add("s10_1", "足元に縦に収納したいのよ。");
            M.Add("s10_c1", "匠の技ってすごいわね。\nって感心してる場合じゃないわ。");
            M.Add("s10_c2", "最終ステージクリアしちゃったわよ！");

            // English Super keys use a capital S. S4 and S10 have two clear lines, like s4 and
            // s10.
            M.Add("S1_1", "Welcome to the Super Level. \nThis is a hidden stage. \nLet's try it out.");
            M.Add("S1_c1", "Not bad. \nMaybe you'll survive this level, too.");

            M.Add("S2_1", "Looks like you need to move wall of balls.");
            M.Add("S2_c1", "Very good. That's the way to go.");

            M.Add("S3_1", "The goal is right there, \nbut I guess you need to take a detour.");
            M.Add("S3_c1", "You did good. You must be \nexhausted from all that walking.");

            M.Add("S4_1", "Now, what to do with that floating ball. \nThat's the problem.");
            M.Add("S4_c1", "Wow! You made it! ");
            M.Add("S4_c2", "I mean, I knew you were good, but ...");

            M.Add("S5_1", "Let's put all the balls in line.");
            M.Add("S5_c1", "Excellent job! That's the way it's done!");

            M.Add("S6_1", "Whoa! I'm flashing back to \"Jack and the \nBeanstalk.\" Maybe there's something \nup there. Let's climb.");
            M.Add("S6_c1", "Dang! There's nothing valuable up here.");

            M.Add("S7_1", "Looks like you need to find a way \nto cross to the other side.");
            M.Add("S7_c1", "A-hah! There you go. \nI guess I was right about crossing.");

            M.Add("S8_1", "You're going to have to do something \nabout that ball over your head.");
            M.Add("S8_c1", "There you go. That's using your head.");

            M.Add("S9_1", "You have to get the balls from \nall over and bring them here.");
            M.Add("S9_c1", "Well done, \nriding the ball all the way down like that.");

            M.Add("S10_1", "You need to stack the balls \nvertically under your feet.");
            M.Add("S10_c1", "What can I say? Your technique was \na thing of beauty to watch.");
            M.Add("S10_c2", "Hold on a sec.! \nYou just took the Final Stage!");
            #endregion
            #endregion

            #region ステージネームコール

            // Stage-name keys use the lowercase prefix for both languages. The suffix marks the
            // language: _st is Japanese and _ste is English, as in "i2_st" and "i2_ste". "cl_st"
            // has only the _st form.
            M.Add("cl_st", "？？？？");
            M.Add("t1_st", "はじまりはじまり～");
            M.Add("t1_ste", "Starting Point");
            M.Add("t2_st", "クルって！");
            M.Add("t2_ste", "Flip Up & Down");
            M.Add("t3_st", "壁も登れる");
            M.Add("t3_ste", "Climb the Wall");
            M.Add("t4_st", "回せば見える");
            M.Add("t4_ste", "Rotate & See");
            M.Add("t5_st", "悪路もへっちゃら");
            M.Add("t5_ste", "Bad Road Ahead");
            M.Add("t6_st", "玉を押してみよう");
            M.Add("t6_ste", "Push the Ball");
            M.Add("t7_st", "全部押そう");
            M.Add("t7_ste", "Push All the Balls");
            M.Add("t8_st", "落ちるかな？");
            M.Add("t8_ste", "Ball at the Edge");
            M.Add("t9_st", "玉に飛び乗る！");
            M.Add("t9_ste", "Jump onto the Ball!");
            M.Add("t10_st", "玉乗りでゴー！");
            M.Add("t10_ste", "Ride the Ball!");
            M.Add("b1_st", "本番スタート！");
            // The spaces after "\n" indent the second line of this name. Changing them changes how
            // the two lines line up.
            M.Add("b1_ste", "On Your Mark,\n   Get Set");
            M.Add("b2_st", "一直線");
            M.Add("b2_ste", "Straight Line");
            M.Add("b3_st", "落とし穴あり");
            M.Add("b3_ste", "Pit Trap");
            M.Add("b4_st", "玉渡し");
            M.Add("b4_ste", "Bring the Ball Back");
            M.Add("b5_st", "日時計");
            M.Add("b5_ste", "Sundial");
            M.Add("b6_st", "階段");
            M.Add("b6_ste", "Stairs");
            M.Add("b7_st", "表と裏");
            M.Add("b7_ste", "The Flipside");
            M.Add("b8_st", "離島へ渡る");
            M.Add("b8_ste", "Isolated Island");
            M.Add("b9_st", "浮かぶ玉");
            M.Add("b9_ste", "Floating Ball");
            M.Add("b10_st", "山頂へ");
            M.Add("b10_ste", "Mountaintop");

            M.Add("i1_st", "すぐそこ…");
            // A two-line English name with the second line indented by one space. The same pattern
            // appears in i2_ste, i6_ste and i7_ste.
            M.Add("i1_ste", "You're\n Getting Warm");
            M.Add("i2_st", "急がば回れ");
            M.Add("i2_ste", "Rushing It\n Could Cost You");
            M.Add("i3_st", "タワー");
            M.Add("i3_ste", "Tower");
            M.Add("i4_st", "玉オンリー");
            M.Add("i4_ste", "Balls Only");
            M.Add("i5_st", "二階建て");
            M.Add("i5_ste", "Two-Story");
            M.Add("i6_st", "離れてる…");
            M.Add("i6_ste", "You're\n Getting Cold");
            M.Add("i7_st", "ぐるっと回って");
            M.Add("i7_ste", "The Long\n Way Around");
            M.Add("i8_st", "ジャングル");
            M.Add("i8_ste", "Jungle-like");
            M.Add("i9_st", "複眼");
            M.Add("i9_ste", "Compound Eyes");
            M.Add("i10_st", "竜頭");
            M.Add("i10_ste", "Dragon's Head");
            M.Add("a1_st", "分水嶺");
            M.Add("a1_ste", "Watershed");
            M.Add("a2_st", "渦巻き");
            M.Add("a2_ste", "Swirling");
            M.Add("a3_st", "枠の中");
            M.Add("a3_ste", "Balls in Center");
            M.Add("a4_st", "足場なし");
            M.Add("a4_ste", "No Footholds");
            M.Add("a5_st", "脱出");
            M.Add("a5_ste", "Escape");
            M.Add("a6_st", "飛び込み台");
            M.Add("a6_ste", "High Dive");
            M.Add("a7_st", "Ｗ三叉路");
            M.Add("a7_ste", "Dual Junction");
            M.Add("a8_st", "サンドイッチ");
            M.Add("a8_ste", "Sandwich");
            M.Add("a9_st", "ツインタワー");
            M.Add("a9_ste", "Twin Towers");
            M.Add("a10_st", "Ｔ字");
            M.Add("a10_ste", "T-junction");

            // Super stage names follow the same _st and _ste pairing as the other levels.
            M.Add("s1_st", "凸玉");
            M.Add("s1_ste", "Hill of Balls");
            M.Add("s2_st", "玉の壁");
            M.Add("s2_ste", "Wall of Balls");
            M.Add("s3_st", "歩いて歩いて");
            M.Add("s3_ste", "Keep on Walking");
            M.Add("s4_st", "飛ぶ鳥");
            M.Add("s4_ste", "Flying Bird");
            M.Add("s5_st", "中心線へ");
            M.Add("s5_ste", "Center Line");
            M.Add("s6_st", "豆の木");
            M.Add("s6_ste", "Beanstalk");
            M.Add("s7_st", "対岸へ");
            M.Add("s7_ste", "Opposite Bank");
            M.Add("s8_st", "頭上の玉");
            M.Add("s8_ste", "Ball Overhead");
            M.Add("s9_st", "直列");
            M.Add("s9_ste", "In Line");
            M.Add("s10_st", "床下収納");
            M.Add("s10_ste", "Stack Vertically");

            #endregion

        }


        #region Title Strings
        /// <summary>
        /// Public static fields, not const or readonly, so any code can reassign them. They do not
        /// follow isJapanese and hold the same text in either language.
        /// </summary>
        static public string title = "はこたま";
        /// <summary>
        /// The spaces between the letters are part of the stored value, so the letters come out
        /// evenly spaced without extra layout work.
        /// </summary>
        static public string titleAlphabet = "H A C O T A M A";
        /// <summary>
        /// A single box-drawing character used as the menu marker. Replacing it with a wider string
        /// changes the spacing it takes.
        /// </summary>
        static public string menuCursor = "┯";
        #endregion

        #region Crediｔ Strings

        /// <summary>
        /// Heading text for the credits screen, fixed in English.
        /// </summary>
        static public string credits = "CREDITS";

        /// <summary>
        /// creditsRole and creditsName are parallel arrays of four entries each, and the role at
        /// index i belongs with the name at index i. A "\n" inside an entry puts two roles, or two
        /// names, on separate lines within one slot. Adding a role needs a matching name at the
        /// same index.
        /// </summary>
        static public string[] creditsRole = { "Producer", "Title Logo Design\nMotion Designer", "Sound", "Translation" };
        static public string[] creditsName = { "ALEX MORGAN", "SAM PARKER", "JORDAN LEE\nCASEY REED", "TAYLOR GRANT" };

        #endregion
    }
}
