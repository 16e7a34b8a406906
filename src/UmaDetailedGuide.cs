/*
 * Builds a bilingual Chinese and English detail text for a roster entry. It combines a fixed
 * per-id table of weapon, attack and flavor lines with the header and tactics lines taken from
 * UmaUnitGuide.Describe. The table is a static dictionary keyed by the entry's Id. Callers pass
 * the current cost, HP and an optional native weapon list, and get an empty string for ids the
 * table does not cover. Nothing changes after type initialization, so calls need no particular
 * order.
 */
using System.Collections.Generic;
using System.Globalization;
public static class UmaDetailedGuide {
/// <summary>
/// Immutable table row. Weapon already holds both languages in one "Chinese / English" string. The
/// attack and quip texts are kept as separate Chinese and English fields so Describe can put each
/// on its own line.
/// </summary>
private sealed class Detail { internal readonly string Weapon, AttackZH, AttackEN, QuipZH, QuipEN;
/// <summary>
/// Arguments map by position: w to Weapon, az and ae to the Chinese and English attack text, qz and
/// qe to the Chinese and English quip. Swapping two of them silently swaps the output lines.
/// </summary>
internal Detail(string w,string az,string ae,string qz,string qe){Weapon=w;AttackZH=az;AttackEN=ae;QuipZH=qz;QuipEN=qe;} }
/// <summary>
/// Holds fifty rows keyed by the consecutive ids 196260101 through 196260150; any other id makes
/// Describe return an empty string rather than partial text. The collection initializer calls Add,
/// so a repeated key throws during type initialization and breaks every use of the class.
/// </summary>
private static readonly Dictionary<int,Detail> Data=new Dictionary<int,Detail>{
{196260101,new Detail("拳套 / Boxing gloves","拳击连打、近身击退","Rapid punches and close-range knockback","帝王的胜利姿势可不是摆设！","Teio's victory pose isn't just for show!")},
{196260102,new Detail("单手剑 / Sword","基础近战斩击","Basic melee slashes","甜点时间之前，先把战斗结束。","Finish the battle before dessert time.")},
{196260103,new Detail("弓箭 / Bow","远距离单体射击","Long-range single-target arrows","为了日本第一，今天也要射准！","Aim true on the way to number one!")},
{196260104,new Detail("超长枪 / Pike","长距离直刺，保持阵线","Long thrusts that hold the line","前面的风景，不允许敌人挡住。","Nothing gets in the way of the view ahead.")},
{196260105,new Detail("巨剑 / Greatsword","重型横扫，高耐久","Heavy sweeping strikes and high durability","黄金船的王国，规则由她决定。","Gold Ship makes the rules of her kingdom.")},
{196260106,new Detail("手里剑 / Shuriken","连续远程投掷","Repeated ranged throws","哥哥大人，这次我会保护好大家。","This time I'll protect everyone.")},
{196260107,new Detail("治疗法杖 / Healing staff","为附近友军恢复生命","Restores nearby allies' health","乖孩子，站好别乱跑。","Good children, stay where I can heal you.")},
{196260108,new Detail("火枪 / Musket","远程高威力射击，装填较慢","Powerful ranged shots with slow reloads","Let's go! 友军记得掩护我。","Let's go! Cover my reload!")},
{196260109,new Detail("剑与盾 / Sword and shield","盾牌防护与近战挥砍","Shield defense and melee slashes","打完就可以吃饭了吗？","Can we eat after this?")},
{196260110,new Detail("拳击与盾牌 / Fists and shield","近战拳击与防护","Close-range punches and shield defense","第一名的前排，当然是我。","Obviously I'm the number-one frontline.")},
{196260111,new Detail("双斧 / Dual axes","跳跃突击、双持斩击","Leaping charge and dual strikes","够酷就冲，不够酷就再冲一次。","Charge in style. Then charge again.")},
{196260112,new Detail("木棒 / Club","廉价近战挥击","Low-cost melee swings","乌拉拉也能派上大用场！","Urara can make a difference too!")},
{196260113,new Detail("武士刀 / Katana","高级近战、快速斩击","Elite close combat and fast slashes","战术可以复杂，胜利只需要一个。","Tactics may be complex; victory is singular.")},
{196260114,new Detail("烟花弓 / Firework bow","爆炸烟花箭扰乱阵型","Explosive firework arrows disrupt formations","实验结果：敌军被炸得很有科研价值。","Experimental result: spectacular enemy dispersal.")},
{196260115,new Detail("头槌 / Headbutt","冲撞、击退目标","Charges and knocks enemies back","爆进！脑袋就是最直接的武器！","Bakushin! The head is the most direct weapon!")},
{196260116,new Detail("啦啦队花球 / Pom-poms","辅助友军加快攻击","Supports allies by speeding up attacks","祭典开幕，大家一起冲！","The festival begins! Let's go together!")},
{196260117,new Detail("战戟 / Halberd","长柄重型近战挥击","Heavy long-reach polearm strikes","任务：维持阵线。开始执行。","Mission: hold the line. Executing.")},
{196260118,new Detail("近战肢体 / Unarmed","灵活闪避、近身攻击","Agile dodges and melee attacks","涡轮全开！刹车是什么？","Turbo at full throttle! What's a brake?")},
{196260119,new Detail("长棍 / Staff","近战棍击，持续作战","Sustained staff strikes in melee","想打破命运，先打破阵线。","Break the enemy line before breaking destiny.")},
{196260120,new Detail("乐器 / Instrument","吸引敌人并后撤","Distracts enemies and retreats","第三名也能把对手骗得团团转。","Third place can still run circles around you.")},
{196260121,new Detail("飞行近战武器 / Flying melee weapon","从空中接近并近战攻击","Approaches from above for melee strikes","这次不飙车，直接起飞。","No racing today; straight to takeoff.")},
{196260122,new Detail("武士刀 / Katana","近战斩击、偏转部分投射物","Sword attacks and projectile deflection","和风优雅，不代表手下留情。","Graceful doesn't mean gentle.")},
{196260123,new Detail("双持近战武器 / Dual melee weapons","双持连续攻击","Repeated dual-wield attacks","神鹰登场！擂台已经准备好啦！","El Condor enters the ring!")},
{196260124,new Detail("长矛与盾 / Spear and shield","直刺与盾牌防护","Spear thrusts and shield defense","舞台中央，必然是本霸王！","The center of the stage belongs to me!")},
{196260125,new Detail("重斧 / Heavy axe","重击与特殊范围攻击","Heavy strikes and special area attacks","不必多说，砍过去。","Enough talk. Cut through.")},
{196260126,new Detail("投矛 / Throwing spears","中远距离投掷","Mid-to-long-range spear throws","纪律第一，投矛第二，胜利第三。","Discipline first, spears second, victory follows.")},
{196260127,new Detail("草叉 / Pitchfork","低费用长柄戳刺","Low-cost reach attacks","便宜不代表没用，别小看我！","Cheap doesn't mean useless!")},
{196260128,new Detail("草捆护甲与近战 / Hay armor and melee","护甲抵挡部分远程攻击","Armor helps resist projectile attacks","朋友说，躲在草捆后面比较安全。","My friend says the hay is safer.")},
{196260129,new Detail("枪与剑 / Gun and sword","中近距离射击与斩击","Gunfire and slashes at close-to-mid range","有本事就跟我一对一！","Come on, fight me one-on-one!")},
{196260130,new Detail("教练剑 / Teacher's sword","招架反击、近战剑术","Parries and melee counterattacks","这是经过计算的最优解。","This is the calculated optimal solution.")},
{196260131,new Detail("气球弓 / Balloon bow","气球箭使敌人升空","Balloon arrows lift enemy units","塔台注意，敌方目标起飞！","Tower, enemy target airborne!")},
{196260132,new Detail("绘画工具 / Painter's tools","灵活近战与闪避","Agile melee attacks and dodges","画一幅胜利的画吧！","Let's paint a victory!")},
{196260133,new Detail("西洋刺剑 / Rapier","精准刺击与闪避","Precise thrusts and evasive movement","决斗时间，分秒不差。","Duel time, precisely on schedule.")},
{196260134,new Detail("短管散弹枪 / Blunderbuss","近距离散射","Close-range spread shots","闪耀的舞台，也可以很吵。","A dazzling stage can be very loud.")},
{196260135,new Detail("吸血鬼形态 / Vampire form","化为蝙蝠接近，近身攻击","Transforms into a bat to approach targets","别吵，悄悄接近就够了。","Quiet. Just get close.")},
{196260136,new Detail("巨镰 / Scythe","大范围挥扫","Wide sweeping attacks","呜哇，怎么突然变成死神了！","W-wait, how did I become a reaper?!")},
{196260137,new Detail("旋转钉锤 / Spinning mace","旋转近战攻击","Spinning melee attack","一流的旋转，也是一流的胜利。","First-class spins, first-class wins.")},
{196260138,new Detail("药水 / Potions","投掷药水干扰敌军","Throws disruptive potions","今天的幸运道具是这一瓶！","Today's lucky item is this potion!")},
{196260139,new Detail("扇子 / Fan","风力击退、控制敌人位置","Wind knockback controls enemy positioning","能不跑就不跑，让风替我跑。","Why run when the wind can do it for me?")},
{196260140,new Detail("礼物盒 / Presents","随机召唤单位","Summons random units from presents","拆礼物前先祈祷别开出灾难。","Hope your present isn't a disaster.")},
{196260141,new Detail("蛤蜊 / Clams","投出召唤物围攻目标","Throws summons that swarm targets","推的马娘太多，连蛤蜊也来应援！","Too many favorites, even the clams joined in!")},
{196260142,new Detail("金箍棒 / Monkey King staff","分身与棍击","Clones and staff attacks","一个不够开心，就变成一群！","One isn't enough fun? Make a crowd!")},
{196260143,new Detail("爱心弓 / Heart bow","爱心箭使敌方停止正常攻击","Heart arrows interfere with enemy attacks","诶嘿，大家不要打架啦！","Hehe, everyone stop fighting!")},
{196260144,new Detail("冰魔法 / Ice magic","冰冻投射物与控制","Freezing projectiles and crowd control","冰镇拉面？还是冰镇敌人？","Chilled ramen, or chilled enemies?")},
{196260145,new Detail("魔法扫帚 / Magic broom","魔法诅咒与飞行攻击","Magical curses and flying attacks","可爱也是一种超能力哦。","Cuteness is a superpower too.")},
{196260146,new Detail("声波 / Shout","声波冲击与击退","Sonic blasts and knockback","今天的风，稍微有点大。","The wind is a little strong today.")},
{196260147,new Detail("爆弹长杆 / Bomb on a stick","近距离爆炸突击","Close-range explosive charge","千代王的冲刺，请保持安全距离！","Keep clear of Chiyono's charge!")},
{196260148,new Detail("亡灵魔法 / Necromancy","使击败的目标转化为骷髅","Turns defeated targets into skeletons","哼，魔法就是要这么厉害！","Hmph, magic is supposed to be this powerful!")},
{196260149,new Detail("太阳法杖 / Solar wand","阳光区域伤害","Sun-shaped area damage","星光之下，不要站得太密。","Under the stars, don't bunch up.")},
{196260150,new Detail("时间护腕 / Time gauntlet","时间操控特殊攻击","Time-manipulation special attacks","魔术表演开始，时间暂停一下。","The magic show begins. Time, take a pause.")}};
/// <summary>
/// A null entry or an id missing from Data returns empty before UmaUnitGuide is consulted.
/// Otherwise the Chinese (true) text gives the header from its first line, and each language gives
/// tactics from its last line; text without a newline makes LastIndexOf return -1, so Substring(0)
/// keeps the whole string. HP uses format 0.## with invariant culture, so 1234.567 prints as
/// 1234.57 and 50 as 50 in any locale. The result has ten lines, with nativeWeapons added in
/// parentheses only when non-empty.
/// </summary>
public static string Describe(UmaRoster.Entry e,uint cost,float hp,string nativeWeapons){Detail d;if(e==null||!Data.TryGetValue(e.Id,out d))return "";string zh=UmaUnitGuide.Describe(e,cost,true),en=UmaUnitGuide.Describe(e,cost,false);string header=zh.Split('\n')[0],tacticsZH=zh.Substring(zh.LastIndexOf('\n')+1),tacticsEN=en.Substring(en.LastIndexOf('\n')+1);return header+"\n原版 / Native: "+e.BaseName+"\n血量 HP: "+hp.ToString("0.##",CultureInfo.InvariantCulture)+"    费用 Cost: "+cost+"\n武器 Weapon: "+d.Weapon+(string.IsNullOrEmpty(nativeWeapons)?"":" ("+nativeWeapons+")")+"\n攻击与特性 / Attack & traits: "+d.AttackZH+"\n"+d.AttackEN+"\n战术 / Tactics: "+tacticsZH+"\n"+tacticsEN+"\n趣味 / Flavor: "+d.QuipZH+"\n"+d.QuipEN;}}
