/*
 * Presents either a built-in XNA avatar preset animation or a custom keyframed player through one
 * set of members. The constructor that is called fills exactly one of the two animation fields and
 * sets isCustom to match. Every property and Update then branch on isCustom and forward to the
 * filled field. CreateMotionList builds the full catalogue: 11 presets first, then 17 custom clips
 * loaded through MyGame.Instance.Content, which must already be available.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using ACA = CustomAvatarAnimation;

namespace Selmetro
{
    /// <summary>
    /// 従来のAvatarAnimationと新規のCustomAvatarAnimationPlayerを橋渡しするためのクラスです。
    /// </summary>
    public class Motion
    {
        /// <summary>
        /// CustomAvatarAnimationPlayerかどうか
        /// </summary>
        public bool isCustom;

        /// <summary>
        /// モーションの名前
        /// </summary>
        public string name;

        /// <summary>
        /// 新規のCustomAvatarAnimationPlayer
        /// </summary>
        public ACA.CustomAvatarAnimationPlayer customAnimation;

        /// <summary>
        /// 従来のAvatarAnimation
        /// </summary>
        public AvatarAnimation presetAnimation;

        /// <summary>
        /// 従来のAvatarAnimationをベースとしてMotionを作成します。
        /// </summary>
        /// <param name="preset">AvatarAnimationPreset</param>
        public Motion(AvatarAnimationPreset preset)
        {
            this.isCustom = false;
            // The enum's ToString gives the member name, so Stand0 becomes "Stand0".
            name = preset.ToString();
            // customAnimation stays null here, which is why every member must check isCustom
            // before touching either field.
            presetAnimation = new AvatarAnimation(preset);
        }

        /// <summary>
        /// 新規のCustomAvatarAnimationPlayerをベースとしてMotionを作成します。
        /// </summary>
        /// <param name="animationData">CustomAvatarAnimationData</param>
        /// <param name="name">Motionの識別名</param>
        public Motion(ACA.CustomAvatarAnimationData animationData, string name)
        {
            this.isCustom = true;
            this.name = name;

            // The player gets its own name from the loaded data, while Motion.name keeps the
            // caller's string, so the two names can differ.
            customAnimation = new ACA.CustomAvatarAnimationPlayer(
                animationData.Name,
                animationData.Length,
                animationData.Keyframes);
        }

        /// <summary>
        /// 計算されたボーントランスフォームを取得します。
        /// </summary>
        public IList<Matrix> BoneTransforms
        {
            get
            {
                // The returned list belongs to the underlying animation, so it reflects whatever
                // the last Update or CurrentPosition change produced.
                if (this.isCustom)
                {
                    return this.customAnimation.BoneTransforms;
                }
                else
                {
                    return this.presetAnimation.BoneTransforms;
                }
            }
        }

        /// <summary>
        /// アニメーション的な時刻を現在の位置を取得/設定します
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get
            {
                if (this.isCustom)
                {
                    return this.customAnimation.CurrentPosition;
                }
                else
                {
                    return this.presetAnimation.CurrentPosition;
                }
            }
            // Setting the position lets a caller jump or rewind; the bone transforms follow the
            // position of whichever animation is wrapped.
            set
            {
                if (this.isCustom)
                {
                    this.customAnimation.CurrentPosition = value;
                }
                else
                {
                    this.presetAnimation.CurrentPosition = value;
                }
            }
        }

        /// <summary>
        /// アニメーションクリップの時間を取得します。
        /// </summary>
        public TimeSpan Length
        {
            get
            {
                if (this.isCustom)
                {
                    return this.customAnimation.Length;
                }
                else
                {
                    return this.presetAnimation.Length;
                }
            }
        }

        /// <summary>
        /// 現在の位置を、将来のアニメーションの時刻に進めます。
        /// ループする場合、アニメーションは必要に応じて先頭に戻ってループします。
        /// </summary>
        /// <param name="timeSpan">更新する量</param>
        /// <param name="loop">ループするかどうか</param>
        public void Update(TimeSpan timeSpan, bool loop)
        {
            // The elapsed time and loop flag pass through unchanged, so the wrapped type alone
            // decides how to wrap or stop at Length.
            if (this.isCustom)
            {
                this.customAnimation.Update(timeSpan, loop);
            }
            else
            {
                this.presetAnimation.Update(timeSpan, loop);
            }
        }

        /// <summary>
        /// Presets occupy indexes 0 to 10 and custom clips 11 to 27, so reordering either array
        /// shifts every later index.
        /// </summary>
        public static List<Motion> CreateMotionList()
        {
            List<Motion> list = new List<Motion>();
            foreach (AvatarAnimationPreset preset in new AvatarAnimationPreset[]
            {
                AvatarAnimationPreset.Stand0,
                AvatarAnimationPreset.Stand1,
                AvatarAnimationPreset.Stand2,
                AvatarAnimationPreset.Stand3,
                AvatarAnimationPreset.Stand4,
                AvatarAnimationPreset.Stand5,
                AvatarAnimationPreset.Stand6,
                AvatarAnimationPreset.Stand7,
                AvatarAnimationPreset.Clap,
                AvatarAnimationPreset.Wave,
                AvatarAnimationPreset.Celebrate,
            })
            {
                list.Add(new Motion(preset));
            }

            // Each entry is both the asset name under the fbx folder and the Motion's name, so
            // "Jump" loads fbx\Jump.
            string[] motionNames ={
                "Jump",
                "Push",
                "Run",
                "Walk",
                "testmot_04_jump05",
                "testmot_05_wk02",
                "testmot_05_wk02r",
                "testmot_06_idl",
                "testmot_06_idl_ex",
                "mot_idle_orz",
	            "mot_idle_tired",
                "mot_giveup",
	            "mot_point",
	            "mot_joy",
	            "mot_request",
	            "mot_search",
	            "mot_understand",
            };
            foreach(string motionName in motionNames)
            {
                // ContentManager.Load throws if an asset is missing, which aborts the whole list;
                // repeated loads of one name return the cached asset.
                var animationData = MyGame.Instance.Content.Load<ACA.CustomAvatarAnimationData>(@"fbx\" + motionName);
                list.Add(new Motion(animationData, motionName));
            }
            // The list always holds 28 motions when every load succeeds.
            return list;
        }
    }
}
