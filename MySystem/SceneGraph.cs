/*
 * Holds the frame's rendering state in one shared instance: camera matrices, ambient, directional
 * and four point lights, fog, specular, environment cube map, caustics, shadow map and up to four
 * balls for bloom. Setters convert their input into the forms the getters hand out, such as the
 * combined and inverted camera matrices, reciprocal squared light distance, fog scale and offset,
 * and reciprocal focus. So within a frame each Set call must precede the getters that depend on
 * it. ClearBall and ClearPointLight reset the per-frame ball and point-light data.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Utility;

namespace MySystem
{
  internal class SceneGraph
  {
    // シーンに関する情報を管理している
    // 使用したいシェイプや情報を追加していく
    // 大体リセットされる情報と設定情報にわかれる

    // 設定情報
    public bool isWireframe;// ワイヤーフレーム描画か

    public float fade;      // フェードインやアウトに使用

    //  不透明用カメラ情報
    private Matrix view;
    private Matrix projection;
    /// <summary>
    /// Derived in SetCamera from view and projection; only SetCamera writes these, so they always
    /// match each other.
    /// </summary>
    private Matrix viewProjection;
    private Matrix viewProjectionInverse;
    private Matrix viewInverse;
    private Matrix viewInverseRotation;
    private Vector3 cameraPosition;
    private BoundingFrustum viewFrustum;

    // ライト情報
    private Vector3 ambientColor;
    /// <summary>
    /// Stored normalized by SetDirLight.
    /// </summary>
    private Vector3 dirLightVector;
    private Vector3 dirLightColor;

    // フォグ情報
    private Vector4 fogParam;
    private Vector4 fogColor;

    // 環境マッピング
    private TextureCube envTexture;

    // シャドウマッピング
    private Texture2D shadowMapTexture;
    /// <summary>
    /// Combined by ShadowMapTransform and also read by ShadowMapScale.
    /// </summary>
    private Matrix shadowMapView;
    private Matrix shadowMapProjection;

    // ボール情報
    public bool isBevel = true;
    public bool isBloom = true;

    // ポイントライト
    private Vector3[] pointLightPosition = new Vector3[4];
    private Vector3[] pointLightColor = new Vector3[4];
    /// <summary>
    /// Holds 1/(distance²), not the distance itself, as written by SetPointLight.
    /// </summary>
    private float[] pointLightDistance = new float[4];

    // 材質情報
    private Vector4 specularColor = new Vector4(0.5f, 0.5f, 0.5f, 6);

    // ボールのブルーム
    private Texture2D ballBrightTexture;
    /// <summary>
    /// Number of filled ball slots, 0 to 4; AddBall writes at this index.
    /// </summary>
    private int ballCount = 0;
    /// <summary>
    /// XYZ is the centre and W the radius; ballColor keeps RGB plus 1/focus in W.
    /// </summary>
    private Vector4[] ballPosition = new Vector4[4];
    private Vector4[] ballColor = new Vector4[4];
    private float[] ballTransmissivity = new float[4];

    /// <summary>
    /// The only instance, since the constructor is private.
    /// </summary>
    public static readonly SceneGraph Instance = new SceneGraph();

    private SceneGraph()
    {
    }

    // --------------- ---------------
    // カメラ
    // --------------- ---------------
    public Matrix View
    {
      get { return view; }
    }
    public Matrix Projection
    {
      get { return projection; }
    }
    public Matrix ViewProjection
    {
      get { return viewProjection; }
    }
    public Matrix ViewProjectionInverse
    {
      get { return viewProjectionInverse; }
    }
    public Matrix ViewInverse
    {
      get { return viewInverse; }
    }
    public Matrix ViewInverseRotation
    {
      get { return viewInverseRotation; }
    }
    public Vector3 CameraPosition
    {
      get { return cameraPosition; }
    }
    public BoundingFrustum ViewFrustum
    {
      get { return viewFrustum; }
    }
    public void SetCamera(Matrix view, Matrix projection)
    {
      this.view = view;
      this.projection = projection;
      // XNA multiplies row vectors, so view * projection applies the view first.
      viewProjection = view * projection;
      viewProjectionInverse = Matrix.Invert(viewProjection);
      viewInverse = Matrix.Invert(view);
      // Copy of the inverse view with its translation row (M41-M43) zeroed, leaving only its
      // rotation part for turning view-space directions into world space.
      viewInverseRotation = viewInverse;
      viewInverseRotation.M41 = 0.0f;
      viewInverseRotation.M42 = 0.0f;
      viewInverseRotation.M43 = 0.0f;
      // Transforming the view-space origin by the inverse view gives the eye's world position.
      cameraPosition = Vector3.Transform(new Vector3(0, 0, 0), viewInverse);     // カメラ座標を逆行列から取る
      // Rebuilt from the combined matrix on every SetCamera.
      viewFrustum = new BoundingFrustum(viewProjection);
    }

    // --------------- ---------------
    // ライト
    // --------------- ---------------
    public Vector3 AmbientColor
    {
      get { return ambientColor; }
    }
    public void SetAmbient(Color ambientColor)
    {
      this.ambientColor = ambientColor.ToVector3();
    }
    public Vector3 DirLightVector
    {
      get { return dirLightVector; }
    }
    public Vector3 DirLightColor
    {
      get { return dirLightColor; }
    }
    public void SetDirLight(Vector3 dirLightVector, Color dirLightColor)
    {
      // Any length is accepted; a zero vector yields NaN components.
      this.dirLightVector = Vector3.Normalize(dirLightVector);
      this.dirLightColor = dirLightColor.ToVector3();
    }

    //   ポイントライト
    public bool PointLightEnable { get; set; }

    // ライトの位置と距離
    public Vector4[] PointLightPosition
    {
      get
      {
        // Builds a new array on every read, packing each light's position in XYZ and the stored
        // 1/distance² in W; slots never set are zero.
        return new Vector4[]
        {
          new Vector4(pointLightPosition[0],pointLightDistance[0]),
          new Vector4(pointLightPosition[1],pointLightDistance[1]),
          new Vector4(pointLightPosition[2],pointLightDistance[2]),
          new Vector4(pointLightPosition[3],pointLightDistance[3])
        };
      }
    }

    // ライトの色
    public void ClearPointLight()
    {
      // Only the colours are zeroed; positions and distances keep their last values.
      for (int j = 0; j < 4; j += 1)
      {
        pointLightColor[j] = new Vector3(0, 0, 0);
      }
    }

    // ライトの設定
    public void SetPointLight(int index, Vector3 position, float distance, Vector3 color)
    {

      // index must be 0-3, the size of the arrays.
      pointLightPosition[index] = position;
      // For example, distance 10 stores 0.01; distance 0 stores positive infinity.
      pointLightDistance[index] = 1.0f / (distance * distance);
      pointLightColor[index] = color;
    }

    // ライトの色
    public Vector3[] PointLightColor
    {
      // Returns the internal array itself, so edits by a caller change the stored colours.
      get { return pointLightColor; }
    }

    // --------------- ---------------
    // 材質情報
    // --------------- ---------------
    public Vector4 SpecularColor
    {
      get { return specularColor; }
    }
    public void SetSpecular(Vector4 specularColor)
    {
      this.specularColor = specularColor;
    }

    // --------------- ---------------
    // フォグ
    // --------------- ---------------
    public Vector4 FogParam
    {
      get { return fogParam; }
    }
    public Vector4 FogColor
    {
      get { return fogColor; }
    }
    public void SetFog(Vector4 fogParam, Color fogColor)
    {
      this.fogParam = fogParam;
      this.fogColor = fogColor.ToVector4();
    }
    public void SetFog(float nearZ, float farZ, Color fogColor)
    {
      float a = (farZ - nearZ);
      // Chosen so depth * X + Y is 0 at nearZ and 1 at farZ: near 10, far 50 gives a = 40, X =
      // 0.025, Y = -0.25; equal nearZ and farZ divide by zero.
      this.fogParam = new Vector4(1.0f / a, -nearZ / a, 0, 0);
      this.fogColor = fogColor.ToVector4();
    }

    // --------------- ---------------
    // 環境マッピング
    // --------------- ---------------
    static Vector3[] lookDir = new Vector3[]{
             new Vector3(1,0,0),
             new Vector3(-1,0,0),
             new Vector3(0,1,0),
             new Vector3(0,-1,0),
             new Vector3(0,0,-1),
             new Vector3(0,0,1)
         };
    /// <summary>
    /// lookDir and upDir are indexed by (int)CubeMapFace, so their rows follow that enum's order;
    /// the PositiveZ row looks along -Z and the NegativeZ row along +Z.
    /// </summary>
    static Vector3[] upDir = new Vector3[]{
             new Vector3(0,1,0),
             new Vector3(0,1,0),
             new Vector3(0,0,1),
             new Vector3(0,0,-1),
             new Vector3(0,1,0),
             new Vector3(0,1,0)
         };

    public TextureCube EnvTexture
    {
      get { return envTexture; }
    }
    public void SetEnvTexture(TextureCube envTexture)
    {
      this.envTexture = envTexture;
    }
    public static Matrix CubeMapProjection(float zNear, float zFar)
    {
      // 90-degree field of view with square aspect, so each of the six faces spans a quarter turn
      // both ways.
      return Matrix.CreatePerspectiveFieldOfView(FMath.PI / 2.0f, 1.0f, zNear, zFar);
    }
    public static Matrix CubeMapLookAtMatrix(CubeMapFace f)
    {
      // Eye at the origin, so the matrix carries only the face's orientation.
      return Matrix.CreateLookAt(new Vector3(0, 0, 0), lookDir[(int)f], upDir[(int)f]);
    }

    // --------------- ---------------
    // コースティクス
    // --------------- ---------------
    public Texture2D CausticsTexture { get; set; }

    // --------------- ---------------
    // シャドウマッピング
    // --------------- ---------------
    public Texture2D ShadowMapTexture
    {
      get { return shadowMapTexture; }
    }
    public Matrix ShadowMapTransform
    {
      // Shadow view is applied before shadow projection, matching the order used in SetCamera.
      get { return shadowMapView * shadowMapProjection; }
    }
    public void SetShadowMapTexture(Texture2D shadowMapTexture, Matrix shadowMapView, Matrix shadowMapProjection)
    {
      this.shadowMapTexture = shadowMapTexture;
      this.shadowMapView = shadowMapView;
      this.shadowMapProjection = shadowMapProjection;
    }
    public Vector4 ShadowMapScale
    {
      // Packs the projection's X and Y scales with -M33 and -1/M33; an M33 of zero gives infinity
      // in W.
      get { return new Vector4(shadowMapProjection.M11, shadowMapProjection.M22, -shadowMapProjection.M33, -1 / shadowMapProjection.M33); }
    }

    // --------------- ---------------
    // ボールのブルーム
    // --------------- ---------------
    public Texture2D BallBrightTexture
    {
      get { return ballBrightTexture; }
    }
    public void SetBallBrightTexture(Texture2D ballBrightTexture)
    {
      this.ballBrightTexture = ballBrightTexture;
    }
    public void ClearBall()
    {
      ballCount = 0;
      for (int i = 0; i < 4; i += 1)
      {
        ballPosition[i] = new Vector4(0, 0, 0, 0);
        ballColor[i] = new Vector4(0, 0, 0, 0);
        ballTransmissivity[i] = 0.0f;
      }
    }
    public void AddBall(Vector3 position, float radius, Vector3 color, float focus, float transmissivity)
    {
      // Balls past the fourth are dropped without notice.
      if (ballCount == 4)
      {
        return;
      }
      ballPosition[ballCount] = new Vector4(position, radius);
      // Focus is stored as its reciprocal; focus 0 gives infinity.
      ballColor[ballCount] = new Vector4(color, 1.0f / focus);
      ballTransmissivity[ballCount] = transmissivity;
      ballCount += 1;
    }
    public Vector4[] BallPosition
    {
      get { return ballPosition; }
    }
    public  Vector4[] BallPositionSMV
    {
      get
      {
        Vector4[] a = new Vector4[4];
        for (int i = 0; i < 4; i += 1)
        {
          // Each slot's centre goes through ShadowMapTransform with its radius kept in W; empty
          // slots transform the origin.
          a[i] = new Vector4(Vector3.Transform(new Vector3(ballPosition[i].X, ballPosition[i].Y, ballPosition[i].Z), ShadowMapTransform), ballPosition[i].W);
        }
        return a;
      }
    }
    public Vector4 SMVZ
    {
      // Each BallPositionSMV read rebuilds all four entries; only their Z is kept here.
      get { return new Vector4(BallPositionSMV[0].Z, BallPositionSMV[1].Z, BallPositionSMV[2].Z, BallPositionSMV[3].Z); }
    }
    public Vector4 BallRadius
    {
      get { return new Vector4(ballPosition[0].W, ballPosition[1].W, ballPosition[2].W, ballPosition[3].W); }
    }

    // 焦点距離の逆数
    public Vector4 BallRFocus
    {
      // Reads the 1/focus that AddBall stored in each colour's W.
      get { return new Vector4(ballColor[0].W,  ballColor[1].W,  ballColor[2].W,  ballColor[3].W); }
    }

    // ボールの色
    public Vector4[] BallColor
    {
      // Returns the internal array, with 1/focus in each W.
      get { return ballColor; }
    }

  }
}
